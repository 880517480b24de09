/*
 * Runs install tokens for downloadable items with a cap on how many run at once, and holds the
 * rest in first-in, first-out order. Enqueue reuses any queued or running token whose item equals
 * the new one; otherwise it creates a token and queues it. ProcessQueue moves the oldest queued
 * token into the running list and starts it. Each completion frees a slot and calls ProcessQueue
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.Services.Impl
{
    public class InstallQueue
    {
        /// <summary>
        /// With a cap of zero, no token is ever started.
        /// </summary>
        private readonly uint _maxConcurrentInstallations;
        private readonly List<IInstallToken> _queue = new List<IInstallToken>();
        private readonly List<IInstallToken> _running = new List<IInstallToken>();

        public InstallQueue(uint maxConcurrentInstallations)
        {
            _maxConcurrentInstallations = maxConcurrentInstallations;
        }

        public IInstallToken Enqueue(IDownloadableItemInfo itemInfo, OnInstallStateChangedHandler stateChangedHandler = null, OnInstallCompletedHandler installCompletedHandler = null)
        {
            IInstallToken token;
            // Both lists are locked, _running first. ProcessQueue takes them in the same order
            // through PopQueue, and any code holding both must keep that order.
            lock (_running)
            lock (_queue)
            {
                // Matching uses the item's Equals override, so equal items share one token, and
                // each caller's handlers are added to that token.
                token = _queue.FirstOrDefault(t => Equals(t.ItemInfo, itemInfo));
                if (token != null)
                {
                    // Token is queued. Return queued token.
                    SubscribeEvents(token, stateChangedHandler, installCompletedHandler);
                    return token;
                }
                token = _running.FirstOrDefault(t => Equals(t.ItemInfo, itemInfo));
                if (token != null)
                {
                    // Token is inflight. Return running token.
                    SubscribeEvents(token, stateChangedHandler, installCompletedHandler);
                    return token;
                }

                token = FactoryToken(itemInfo);
                SubscribeEvents(token, stateChangedHandler, installCompletedHandler);
                // Only a newly created token gets the queue's completion handler, so it is
                // subscribed once however many callers share the token.
                token.InstallCompleted += OnInstallCompleted;
                _queue.Add(token);
            }
            // Runs after the locks are released. It starts this token at once only if a slot is
            // free and this token is the oldest queued.
            ProcessQueue();

            return token;
        }

        public IReadOnlyList<IInstallToken> GetInstallsQueuedOrInProgress()
        {
            // Running tokens come before queued ones in the returned copy.
            List<IInstallToken> result = new List<IInstallToken>();

            lock (_running)
            {
                foreach (var installToken in _running)
                {
                    result.Add(installToken);
                }
            }

            lock (_queue)
            {
                foreach (var installToken in _queue)
                {
                    result.Add(installToken);
                }
            }

            return result;
        }

        /// <summary>
        /// Starts at most one token per call. Example with a cap of 4: with four running, a fifth
        /// enqueued token stays queued; when one finishes, OnInstallCompleted drops the count to 3
        /// and this call starts the fifth.
        /// </summary>
        private void ProcessQueue()
        {
            lock (_running)
            {
                if (_running.Count < _maxConcurrentInstallations)
                {
                    IInstallToken token = PopQueue();
                    if (token != null)
                    {
                        _running.Add(token);
                        token.StartInstallation();
                    }
                }
            }
        }

        private IInstallToken PopQueue()
        {
            IInstallToken token;
            lock (_queue)
            {
                token = _queue.FirstOrDefault();
                if (token != null)
                {
                    _queue.RemoveAt(0);
                }
            }
            return token;
        }

        private void OnInstallCompleted(IInstallToken sender, bool wasCancelled)
        {
            bool found;
            lock (_running)
            {
                found = _running.Remove(sender);
            }
            // A token that reports completion before it was started is taken out of the queue
            // instead.
            if (!found)
            {
                lock (_queue)
                {
                    found = _queue.Remove(sender);
                }
            }

            if (found)
            {
                ProcessQueue();
            }

            // Unsubscribes and disposes the token whether or not it was found in either list.
            sender.InstallCompleted -= OnInstallCompleted;
            sender.Dispose();
        }

        private void SubscribeEvents(IInstallToken token, OnInstallStateChangedHandler stateChangedHandler, OnInstallCompletedHandler installCompletedHandler)
        {
            if(stateChangedHandler != null)
                token.StateChanged += stateChangedHandler;
            if (installCompletedHandler != null)
                token.InstallCompleted += installCompletedHandler;
        }

        /// <summary>
        /// Picks the token type from the item's runtime type; any other item type gives null.
        /// </summary>
        private static IInstallToken FactoryToken(IDownloadableItemInfo itemInfo)
        {
            if (itemInfo is DownloadableTtsVoiceInfo downloadableTtsVoiceInfo)
            {
                return new VoiceInstallToken(downloadableTtsVoiceInfo);
            }
            else if (itemInfo is DownloadableSymbolSetInfo downloadableSymbolSetInfo)
            {
                return new SymbolSetInstallToken(downloadableSymbolSetInfo);
            }
            else if (itemInfo is DownloadableVoiceAccountInfo downloadableVoiceAccountInfo)
            {
                return new VoiceAccountInstallToken(downloadableVoiceAccountInfo);
            }
            return null;
        }
    }
}
