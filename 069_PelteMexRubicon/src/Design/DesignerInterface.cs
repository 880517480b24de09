using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Design
{
    /// <summary>
    /// The designer as the activity's UI (JavaScript) drives it; the C# side names none of its
    /// members.
    /// </summary>
    [RubiconObjectProxyable]
    public class DesignerInterface
    {
    }
}
