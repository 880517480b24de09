using System;

namespace Briteza.Sas
{
    internal enum PlaybackEngineType
    {
        Speech,
        Audio
    }

    /// <summary>
    /// Base for engines whose platform resources are created, used and destroyed only through
    /// _thread. The RunNow&lt;TResult&gt; calls return the result computed on that thread.
    /// </summary>
    internal abstract class PlaybackEngine : IDisposable
    {
        private ISasThread _thread;
        private bool _isActive;
        private bool _isCreated;

        public abstract PlaybackEngineType EngineType { get; }

        #region Shared Code (Subclasses run on Background Thread)

        // Called when the engine is created and ready for |OnStartPlayback| calls.
        protected abstract void OnCreateEngine(object data);

        // Called when the engine is destroyed and will never receive another call.
        protected abstract void OnDestroyEngine();

        // Called when the playback queue is ready for the next item.
        protected abstract void OnStartPlayback<T>(Action<T> startPlaybackAction);

        // Called to determine if playback has finished or not.
        protected abstract bool OnIsPlaybackFinished();

        // Called to halt playback.
        protected abstract void OnStop();

        #endregion

        #region Main Thread

        protected PlaybackEngine(ISasThreadFactory threadFactory)
        {
            // An engine starts inactive, so DeactivatedTime is set from construction. It is null
            // only while the engine is active.
            DeactivatedTime = DateTime.Now;
            _thread = threadFactory.FactoryThread("PlaybackEngine");
        }

        public bool IsActive()
        {
            return _isActive;
        }

        public DateTime? DeactivatedTime { get; private set; }

        // Performs a secondary task of communicating to the Speech and Audio sequencers whether IsPlaybackFinished.
        public bool IsPlaybackFinished()
        {
            return _thread.RunNow(() => OnIsPlaybackFinished());
        }

        // Stops playback on the engine if the desired engine.
        public void Stop()
        {
            _thread.RunNow(() => OnStop());
        }

        // Marks the engine as active or inactive. Inactive engines can be destroyed once they are no
        // longer relevant to playback (e.g. speech has finished, no new speech is receiver, therefore
        // destroy the engine's resources to recover memory). Active engines cancel the destruction timer
        // and can be reactivated.
        public void SetActive(bool active)
        {
            // Activating an engine that was never created creates it with null data. Subclasses
            // then get no factory and hold no player or voice.
            if (active && !_isCreated)
            {
                CreateEngine(null);
            }

            // Only a real change of state updates DeactivatedTime, so calling SetActive(false)
            // again keeps the first deactivation time.
            if (_isActive != active)
            {
                _isActive = active;
                if (_isActive)
                {
                    DeactivatedTime = null;
                }
                else
                {
                    DeactivatedTime = DateTime.Now;
                }
            }
        }

        // Creates the platform resources required to perform playback of this engine's desired
        // engine.
        public void CreateEngine(object data)
        {
            // The flag is set only after RunNow returns. If OnCreateEngine throws out of RunNow,
            // the engine stays uncreated and a later call tries again.
            if (!_isCreated)
            {
                _thread.RunNow(() => OnCreateEngine(data));
                _isCreated = true;
            }
        }

        // Destroys the platform resources required to perform playback of this engine's desired
        // engine, recovering memory.
        public void DestroyEngine()
        {
            if (_isCreated)
            {
                _thread.RunNow(() => OnDestroyEngine());
                _isCreated = false;
                // Destroying also marks the engine inactive, but DeactivatedTime keeps its earlier
                // value.
                _isActive = false;
            }
        }

        public void Play<T>(Action<T> startPlaybackAction)
        {
            _thread.RunNow(() =>
            {
                OnStartPlayback(startPlaybackAction);
            });
        }

        public void Dispose()
        {
            // Resources are destroyed on the thread before the thread is disposed, because
            // OnDestroyEngine needs that thread to run.
            DestroyEngine();

            _thread?.Dispose();
            _thread = null;

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
