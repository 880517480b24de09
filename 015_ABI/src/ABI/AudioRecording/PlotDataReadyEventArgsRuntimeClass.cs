using System;

namespace ABI.AudioRecording
{
    /// <summary>
    /// Identifier of the default interface of the PlotDataReadyEventArgs runtime class.
    /// </summary>
    internal static class PlotDataReadyEventArgsRuntimeClass
    {
        public static Guid IID => typeof(global::AudioRecording.__IPlotDataReadyEventArgsPublicNonVirtuals).GUID;
    }
}
