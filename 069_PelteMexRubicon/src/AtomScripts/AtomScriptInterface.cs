using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.AtomScripts
{
    /// <summary>
    /// The atoms' scripts as the activity's UI (JavaScript) edits them; the C# side names none of
    /// its members.
    /// </summary>
    [RubiconObjectProxyable]
    public class AtomScriptInterface
    {
    }
}
