using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Images
{
    /// <summary>
    /// The symbol editor as the activity's UI (JavaScript) drives it; the C# side names none of
    /// its members.
    /// </summary>
    [RubiconObjectProxyable]
    public class SymbolEditorInterface
    {
    }
}
