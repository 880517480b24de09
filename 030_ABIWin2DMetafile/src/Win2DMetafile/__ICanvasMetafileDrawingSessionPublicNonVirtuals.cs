namespace Win2DMetafile
{
    /// <summary>
    /// Default interface of CanvasMetafileDrawingSession. The class has static members only, so
    /// the interface has no members.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Win2DMetafile")]
    internal interface __ICanvasMetafileDrawingSessionPublicNonVirtuals
    {
    }
}
