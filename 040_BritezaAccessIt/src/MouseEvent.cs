namespace Briteza.AccessIt
{
    /// <summary>
    /// Mouse buttons pressed and/or released, a move and a scroll. Events add up with +, e.g.
    /// LeftRelease + RightRelease releases both buttons.
    /// </summary>
    public class MouseEvent : AccessItEvent
    {
        public static readonly MouseEvent LeftPress = new MouseEvent { LPress = true };
        public static readonly MouseEvent LeftRelease = new MouseEvent { LRelease = true };
        public static readonly MouseEvent LeftClick = LeftPress + LeftRelease;
        public static readonly MouseEvent RightPress = new MouseEvent { RPress = true };
        public static readonly MouseEvent RightRelease = new MouseEvent { RRelease = true };
        public static readonly MouseEvent RightClick = RightPress + RightRelease;
        public static readonly MouseEvent MiddlePress = new MouseEvent { MPress = true };
        public static readonly MouseEvent MiddleRelease = new MouseEvent { MRelease = true };
        public static readonly MouseEvent MiddleClick = MiddlePress + MiddleRelease;
        public static readonly MouseEvent ContinuousMove = new MouseEvent { IsContinuous = true };

        public bool LPress { get; private set; }
        public bool LRelease { get; private set; }
        public bool RPress { get; private set; }
        public bool RRelease { get; private set; }
        public bool MPress { get; private set; }
        public bool MRelease { get; private set; }
        public bool IsContinuous { get; private set; }

        /// <summary>
        /// Null when the event has no move on that axis or no scroll.
        /// </summary>
        public short? X { get; private set; }
        public short? Y { get; private set; }
        public short? S { get; private set; }

        private MouseEvent()
        {
        }

        public static MouseEvent WithMove(short x, short y)
        {
            return new MouseEvent { X = x, Y = y };
        }

        /// <summary>
        /// Joins the buttons and flags of both events; moves and scrolls of both are summed.
        /// </summary>
        public static MouseEvent operator +(MouseEvent a, MouseEvent b)
        {
            return new MouseEvent
            {
                LPress = a.LPress || b.LPress,
                LRelease = a.LRelease || b.LRelease,
                RPress = a.RPress || b.RPress,
                RRelease = a.RRelease || b.RRelease,
                MPress = a.MPress || b.MPress,
                MRelease = a.MRelease || b.MRelease,
                IsContinuous = a.IsContinuous || b.IsContinuous,
                X = Sum(a.X, b.X),
                Y = Sum(a.Y, b.Y),
                S = Sum(a.S, b.S)
            };
        }

        private static short? Sum(short? a, short? b)
        {
            if (a == null && b == null)
                return null;
            return (short)((a ?? 0) + (b ?? 0));
        }
    }
}
