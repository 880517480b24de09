/*
 * Exposes the app's zip extraction service, resolved from CoreIoc at construction, to the TTS
 * library. A progress callback from the library is adapted back to the app's
 * IOperationProgressCallback by the nested wrapper, which forwards each call directly.
 */
using System.Collections.Generic;
using System.Threading;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.IO;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public class SnapTtsZipFileServiceWrapper : ITtsZipFileService
    {
        private readonly IZipFileService _wrappedService;

        public SnapTtsZipFileServiceWrapper()
        {
            _wrappedService = CoreIoc.Provider.Resolve<IZipFileService>();
        }

        public IEnumerable<string> ExtractZipFile(string zipFilePath, string extractPath, CancellationToken cancellationToken, ITtsOperationProgressCallback progressCallback = null)
        {
            if (progressCallback != null)
            {
                // With a callback present, it is wrapped so the app service can report progress
                // and completion back to the TTS side.
                return _wrappedService.ExtractZipFile(zipFilePath, extractPath, cancellationToken, new SnapTtsProgressOperationCallbackWrapper(progressCallback));
            }
            // With no callback, the overload without one is used, so no wrapper around null is
            // ever built.
            return _wrappedService.ExtractZipFile(zipFilePath, extractPath, cancellationToken);
        }

        /// <summary>
        /// Unlike SnapTtsOperationProgressCallbackWrapper, this forwards on the calling thread with
        /// no main-thread dispatch.
        /// </summary>
        public class SnapTtsProgressOperationCallbackWrapper : IOperationProgressCallback
        {
            private readonly ITtsOperationProgressCallback _wrappedCallback;

            public SnapTtsProgressOperationCallbackWrapper(ITtsOperationProgressCallback wrappedCallback)
            {
                _wrappedCallback = wrappedCallback;
            }

            public float ProgressFrequencyRatio => _wrappedCallback.ProgressFrequencyRatio;

            public void OnProgressChanged(long unitsReceived, long totalUnits)
            {
                _wrappedCallback.OnProgressChanged(unitsReceived, totalUnits);
            }

            public void OnOperationCompleted(bool wasCancelled, System.Exception error)
            {
                _wrappedCallback.OnOperationCompleted(wasCancelled, error);
            }
        }
    }
}
