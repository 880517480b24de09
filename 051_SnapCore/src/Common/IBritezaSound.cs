using Snap.Core.EntityModel;

namespace Snap.Core.Common;

public interface IBritezaSound : IBritezaData
{
    /// <summary>
    /// Sound details travel alongside the raw bytes inherited from IBritezaData.
    /// </summary>
    public SoundMetadata Metadata { get; }
}
