using System;

namespace PelteMex.Atom
{
    /// <summary>
    /// One shape of an atom's render data, drawn in the atom's own coordinates.
    /// </summary>
    public interface IDrawShape : IDisposable
    {
        ShapeDrawType Type { get; }
    }
}
