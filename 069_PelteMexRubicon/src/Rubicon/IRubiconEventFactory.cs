namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// The platform's source of script events, set once through RubiconEventBuilder.
    /// </summary>
    public interface IRubiconEventFactory
    {
    }
}
