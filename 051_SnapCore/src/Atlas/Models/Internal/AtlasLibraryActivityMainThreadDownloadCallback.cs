/*
 * Receives download progress and completion for one activity and forwards both to caller-supplied
 * delegates on the main thread. Each callback is queued through the main-thread dispatcher, so the
 * delegates run later on that thread, not on the thread that reported. Either delegate may be
 * null, in which case that event is dropped.
 */
namespace Snap.Core.Atlas.Models.Internal
{
   using System;
   using Ioc;
   using Microsoft.Extensions.Logging;
   using Snap.Core.Services;

   public class AtlasLibraryActivityMainThreadDownloadCallback : IOperationProgressCallback
   {
      private readonly ILogger<AtlasLibraryActivityMainThreadDownloadCallback> _logger;
      private readonly AtlasLibraryActivity _activity;
      private readonly Action<AtlasLibraryActivity, bool, Exception> _onOperationCompleted;
      private readonly Action<AtlasLibraryActivity, AtlasLibraryActivityDownloadState, long, long> _onProgressChanged;
      private IMainThreadDispatcher _dispatcher;

      public AtlasLibraryActivityMainThreadDownloadCallback(AtlasLibraryActivity activity, Action<AtlasLibraryActivity, AtlasLibraryActivityDownloadState, long, long> onProgressChanged, Action<AtlasLibraryActivity, bool, Exception> onOperationCompleted)
      {
         _logger = CoreIoc.Provider.Resolve<ILogger<AtlasLibraryActivityMainThreadDownloadCallback>>();
         _activity = activity;
         _onProgressChanged = onProgressChanged;
         _onOperationCompleted = onOperationCompleted;
      }

      /// <summary>
      /// Resolved from the container on first use and cached afterwards.
      /// </summary>
      private IMainThreadDispatcher Dispatcher => _dispatcher ?? (_dispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>());

      /// <summary>
      /// Set by the owner as the download moves between stages. It is read when the queued action
      /// runs, not when progress is reported.
      /// </summary>
      public AtlasLibraryActivityDownloadState DownloadState { get; set; }

      public float ProgressFrequencyRatio => 0.01f;

      public void OnProgressChanged(long unitsReceived, long totalUnits)
      {
         // unitsReceived and totalUnits are captured at call time, but DownloadState is read via
         // this when the action executes. For example, if progress 50/100 is queued and
         // DownloadState changes before the main thread runs it, the delegate gets 50/100 with the
         // new state.
         Dispatcher.RequestMainThreadAction(() => { _onProgressChanged?.Invoke(_activity, DownloadState, unitsReceived, totalUnits); });
      }

      public void OnOperationCompleted(bool wasCancelled, Exception error)
      {
         Dispatcher.RequestMainThreadAction(() => { _onOperationCompleted?.Invoke(_activity, wasCancelled, error); });
      }
   }
}
