using System;
using System.Threading.Tasks;

namespace Briteza.Tts.Net
{
    internal static class TaskExtensions
    {
        /// <summary>
        /// async void, so the caller never waits; the task's exception is observed and dropped.
        /// </summary>
        public static async void FireAndForget(this Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }
    }
}
