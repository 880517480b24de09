using Snap.Core.Services;

namespace Snap.Core.Common;

/// <summary>
/// A symbol image shown with replaced colors: the source image and the replacement applied to it.
/// </summary>
public interface IColorizedImage : IBritezaImage
{
    IBritezaImage Source { get; }

    IColorReplacementInfo ColorInfo { get; }
}
