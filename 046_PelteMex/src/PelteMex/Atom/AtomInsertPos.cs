namespace PelteMex.Atom
{
    /// <summary>
    /// Where a container takes a new child: its place (X, Y) relative to the container, and its
    /// index among the children (the last is on top).
    /// </summary>
    public class AtomInsertPos
    {
        public AtomInsertPos(int x, int y, int index)
        {
            X = x;
            Y = y;
            Index = index;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public int Index { get; set; }
    }
}
