namespace AudioRecording
{
    public sealed partial class AudioRecorder
    {
        /// <summary>
        /// Selects the interface an AsInternal overload returns.
        /// </summary>
        private struct InterfaceTag<I>
        {
        }
    }
}
