namespace PelteMex.Atom
{
    /// <summary>
    /// What kind of shape an IDrawShape is, so a renderer can tell them apart without their
    /// classes. DragSourceBlink is the player's own flashing overlay on a dragged atom.
    /// </summary>
    public enum ShapeDrawType
    {
        Rect,
        Circle,
        Ellipse,
        Text,
        Path,
        Line,
        Arc,
        Bezier,
        Image,
        Atom,
        DragSourceBlink
    }
}
