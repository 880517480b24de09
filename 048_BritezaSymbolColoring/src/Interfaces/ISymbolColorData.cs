namespace Briteza.SymbolColoring.Interfaces
{
    // Represents a color found in an exacting storage format
    public interface ISymbolColorData
    {
        /// <summary>
        /// Analyzers read only this color, in list order.
        /// </summary>
        SymbolColor Color { get; }
    }
}
