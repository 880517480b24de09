namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// The platform's fonts as the engine sees them; the Atlas font service extends it with lookups
    /// by family name.
    /// </summary>
    public interface ICultureFontService
    {
    }
}
