namespace AudioRecording.WASAPIAudio
{
    /// <summary>
    /// Default interface of PlotDataReadyEvent. The class has a static event only, so the
    /// interface has no members.
    /// </summary>
    [global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording")]
    internal interface __IPlotDataReadyEventPublicNonVirtuals
    {
    }
}
