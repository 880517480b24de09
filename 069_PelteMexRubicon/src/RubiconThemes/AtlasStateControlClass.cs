/*
 * Theme class for check boxes and radio buttons. The constructor turns on style sets and registers
 * one sub-class whose only part is a transparent background. That sub-class's Draw always paints
 * the part as enabled. CreatePart replaces four part kinds with Atlas versions and leaves all
 * others to the base class. The check frame draws nothing but reports a thickness of 5, and the
 * check part keeps ThemePart behaviour. The radio frame draws a gray ring around a white disc. The
 * radio dot is dark blue when on, hot or pressed, and light gray when disabled.
 */
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class AtlasStateControlClass : ThemeStateControlClass
    {
        public AtlasStateControlClass(Theme theme)
            : base(theme, null)
        {
            _supportsStyleSet = true;
            AddSubClass(new AtlasStateControl(this, new ThemeSubClassId(ThemeSubClassGroup.SubClass, 0, 0)));//BR16253. Default provided for moved elements.
        }

        /// <summary>
        /// Maps a part kind to a part object. The four Atlas kinds get private parts built around
        /// this class; any other kind falls through to base.CreatePart.
        /// </summary>
        protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
        {
            switch (themeStateControlClassPart)
            {
                case ThemeStateControlClassPart.AtlasStateCheckFrame:
                    return new AtlasStateCheckFramePart(this);
                case ThemeStateControlClassPart.AtlasStateCheck:
                    return new AtlasStateCheckPart(this);
                case ThemeStateControlClassPart.AtlasStateRadioFrame:
                    return new AtlasStateRadioFramePart(this);
                case ThemeStateControlClassPart.AtlasStateRadio:
                    return new AtlasStateRadioPart(this);
                default:
                    return base.CreatePart(themeStateControlClassPart);
            }
        }

        private class AtlasStateControl : ThemedStateControl
        {
            public AtlasStateControl(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "System Check Box", id)
            {
            }

            /// <summary>
            /// Returns a part only for Background and null for any other kind requested.
            /// </summary>
            protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
            {
                if (themeStateControlClassPart == ThemeStateControlClassPart.Background)
                {
                    return new AtlasBackgroundPart(this);
                }
                return null;
            }

            public override void Draw(PelteMex.Rubicon.Drawing.Shapes.ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                // Relies on Parts holding at least one part, the Background part built above. The
                // state passed in is ignored, so the background draws the same in every control
                // state.
                Parts[0].Draw(drawer, rect, props, ControlState.enabled);
            }

            private class AtlasBackgroundPart : ThemePart
            {
                public AtlasBackgroundPart(ThemeSubClass subClass) : base(subClass, "SysCheckBackgroundPart")
                {
                    // Both colors are transparent, so this part leaves whatever lies beneath it
                    // visible.
                    _prop.BgColor = Color.Transparent;
                    _prop.BorderColor = Color.Transparent;
                }
            }
        }

        private class AtlasStateCheckFramePart : ThemePart
        {
            public AtlasStateCheckFramePart(ThemeClass themeClass) : base(themeClass, "SysCheckFramePart")
            {
            }

            /// <summary>
            /// Empty body: the check frame paints nothing, yet GetPartThickness still reports a
            /// thickness of 5 for it.
            /// </summary>
            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {

            }

            public override int GetPartThickness()
            {
                return 5;
            }
        }

        /// <summary>
        /// No overrides, so drawing and thickness come from ThemePart unchanged.
        /// </summary>
        private class AtlasStateCheckPart : ThemePart
        {
            public AtlasStateCheckPart(ThemeClass themeClass) : base(themeClass, "SysCheckCheckPart")
            {
            }
        }

        private class AtlasStateRadioFramePart : ThemePart
        {
            /// <summary>
            /// Fixed drawing values for this part; Draw does not read the props passed to it.
            /// </summary>
            private int BorderWidth = 2;
            private int FrameThickness = 10;
            private Color FillColor = Color.White;
            private Color BorderColor = Color.Gray;
            public AtlasStateRadioFramePart(ThemeClass themeClass) : base(themeClass, "SysRadioFramePart")
            {
            }

            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                var borderRect = rect;
                // A negative Inflate shrinks the rectangle on every side. For example, a 20x20
                // rect at (0,0) with BorderWidth 2 gives a 16x16 fill rect at (2,2).
                var fillRect = Rectangle.Inflate(borderRect, -BorderWidth, -BorderWidth);

                // The ring is drawn first and the white disc second, so the disc lies on top where
                // the two meet.
                drawer.DrawEllipse(borderRect, new Pen(BorderColor, BorderWidth));
                drawer.DrawEllipse(fillRect, new Brush(FillColor));
            }

            public override int GetPartThickness()
            {
                // Reports 10, twice the check frame's 5.
                return FrameThickness;
            }
        }

        private class AtlasStateRadioPart : ThemePart
        {
            private Color FillColor = Color.DarkBlue;
            private Color DisabledColor = Color.LightGray;
            public AtlasStateRadioPart(ThemeClass themeClass) : base(themeClass, "SysRadioButtonPart")
            {
            }
            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                // Hot and pressed also get the filled dot. Any other state, such as plain enabled,
                // draws nothing and leaves only the frame.
                if (state == ControlState.on || state == ControlState.hot || state == ControlState.pressed)
                {
                    drawer.DrawEllipse(rect, new Brush(FillColor));
                }
                else if (state == ControlState.disabled)
                {
                    drawer.DrawEllipse(rect, new Brush(DisabledColor));
                }
            }
        }
    }
}
