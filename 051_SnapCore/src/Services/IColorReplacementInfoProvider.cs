namespace Snap.Core.Services
{
    /// <summary>
    /// Gives the color replacement for a symbol (a page set, page or button chooses the colors of
    /// the symbols it shows).
    /// </summary>
    public interface IColorReplacementInfoProvider
    {
        IColorReplacementInfo GetColorReplacementInfo(string identifier, byte[] symbolData = null);
    }
}
