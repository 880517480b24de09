using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.RichText
{
    /// <summary>
    /// The rich text editor as the activity's UI (JavaScript) drives it; the C# side names none of
    /// its members.
    /// </summary>
    [RubiconObjectProxyable]
    public class RichTextEditorInterface
    {
    }
}
