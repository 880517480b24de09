using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.AtomScripts
{
    /// <summary>
    /// The project's script variables as the activity's UI (JavaScript) edits them; the C# side
    /// names none of its members.
    /// </summary>
    [RubiconObjectProxyable]
    public class ProjectVariableInterface
    {
    }
}
