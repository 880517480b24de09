namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// Tells whether this platform can run a project action, by the action's name and its data.
    /// </summary>
    public interface ISupportedActionService
    {
        bool IsActionSupported(string actionName, object data = null);
    }
}
