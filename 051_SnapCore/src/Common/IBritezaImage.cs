namespace Snap.Core.Common;

/// <summary>
/// Image data: the raw bytes and identifier ("IMG:" plus the content hash) of IBritezaData.
/// </summary>
public interface IBritezaImage : IBritezaData
{
}
