/*
 * Base service that caches one video player per string id. Derived classes supply creation and the
 * foreground and background handling. Each player removes itself from the cache through the
 * callback passed in at creation. PrepareForForeground records the owner that later-created
 * players receive.
 */
using System;
using System.Collections.Generic;
using Briteza.Atlas.Interfaces;

namespace Briteza.Atlas.Types
{
    public abstract class BritezaAtlasVideoPlayerService : IBritezaAtlasVideoPlayerService
    {
        private readonly Dictionary<string, IBritezaAtlasVideoPlayer> _players = new Dictionary<string, IBritezaAtlasVideoPlayer>();
        /// <summary>
        /// Null until PrepareForForeground runs; players created before then get a null owner.
        /// </summary>
        private object _owner;

        public IBritezaAtlasVideoPlayer Factory(string id)
        {
            // The same id always returns the cached player until that player's disposing callback
            // removes it.
            if (_players.TryGetValue(id, out var player))
            {
                return player;
            }

            player = FactoryVideoPlayer(_owner, () => _players.Remove(id));
            _players.Add(id, player);
            return player;
        }

        public void UpdateBounds(string id, BritezaAtlasRect bounds)
        {
            if (!_players.TryGetValue(id, out var player))
            {
                return;
            }

            // Changes smaller than 1 unit on every edge are ignored; for example, Left 10.4
            // against 10.0 leaves the bounds untouched.
            if (Math.Abs(bounds.Left - player.VideoBounds.Left) < 1 &&
                Math.Abs(bounds.Top - player.VideoBounds.Top) < 1 &&
                Math.Abs(bounds.Width - player.VideoBounds.Width) < 1 &&
                Math.Abs(bounds.Height - player.VideoBounds.Height) < 1)
            {
                return;
            }

            player.VideoBounds = bounds;
        }

        public void Play(string id)
        {
            // Unknown ids are ignored silently, as in UpdateBounds.
            if (!_players.TryGetValue(id, out var player))
            {
                return;
            }

            player.Play();
        }

        public void PrepareForForeground(object owner)
        {
            // Stored before the loop so that players created later get the same owner.
            _owner = owner;

            foreach (var player in _players.Values)
            {
                PreparePlayerForForeground(player, owner);
            }
        }

        public void PrepareForBackground()
        {
            foreach (var player in _players.Values)
            {
                PreparePlayerForBackground(player);
            }
        }

        protected abstract IBritezaAtlasVideoPlayer FactoryVideoPlayer(object owner, Action disposingAction);
        protected abstract void PreparePlayerForForeground(IBritezaAtlasVideoPlayer player, object owner);
        protected abstract void PreparePlayerForBackground(IBritezaAtlasVideoPlayer player);
    }
}
