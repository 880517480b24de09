namespace PelteMex.Rubicon.Design
{
    /// <summary>
    /// How a point snaps to the grid: to the nearest line, or to the line at or before it, or
    /// at or after it (as ExpandToGrid does with the corners of a rectangle).
    /// </summary>
    public enum DesignSnapType
    {
        Nearest,
        Down,
        Up
    }
}
