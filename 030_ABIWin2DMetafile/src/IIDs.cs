using System;

/// <summary>
/// Interface identifiers of the default interfaces of this component's runtime classes, as bytes
/// in <see cref="Guid"/> order.
/// </summary>
internal static class IIDs
{
    public static ReadOnlySpan<byte> CanvasMetafileIID() => typeof(global::Win2DMetafile.__ICanvasMetafilePublicNonVirtuals).GUID.ToByteArray();

    public static ReadOnlySpan<byte> CanvasMetafileDrawingSessionIID() => typeof(global::Win2DMetafile.__ICanvasMetafileDrawingSessionPublicNonVirtuals).GUID.ToByteArray();
}
