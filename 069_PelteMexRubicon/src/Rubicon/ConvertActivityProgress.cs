/*
 * Declares the callbacks for activity conversion: one receives a ConvertActivityProgress, one a
 * path and a warning string. The progress object is fixed once constructed.
 */
using System.Collections.Generic;

namespace PelteMex.Rubicon.Rubicon
{
    public delegate void ConvertActivityProgressHandler(ConvertActivityProgress progress);
    public delegate void ConvertActivityCompletionHandler(string path, string warning);

    /// <summary>
    /// This class will be referenced by JavaScript, keep the public api simple.
    /// </summary>
    public class ConvertActivityProgress
    {
        public float Percentage { get; }
        public string MessageKey { get; }
        public Dictionary<string, string> MessageParams { get; }

        public ConvertActivityProgress(float percentage, string messageKey, Dictionary<string, string> messageParams)
        {
            Percentage = percentage;
            MessageKey = messageKey;
            // The caller's dictionary is kept by reference, so the caller's later edits to it show
            // through.
            MessageParams = messageParams;
        }
    }
}
