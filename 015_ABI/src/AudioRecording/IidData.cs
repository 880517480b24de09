/// <summary>
/// Interface identifiers, as bytes in <see cref="System.Guid"/> order.
/// </summary>
internal sealed partial class IidData
{
    internal static global::System.ReadOnlySpan<byte> PlotDataReadyEventIid() => typeof(global::AudioRecording.WASAPIAudio.__IPlotDataReadyEventPublicNonVirtuals).GUID.ToByteArray();
}
