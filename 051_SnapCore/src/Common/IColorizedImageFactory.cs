using Snap.Core.Services;

namespace Snap.Core.Common;

/// <summary>
/// Wraps a symbol image with a color replacement.
/// </summary>
public interface IColorizedImageFactory
{
    IColorizedImage Create(IBritezaImage source, IColorReplacementInfo colorInfo);
}
