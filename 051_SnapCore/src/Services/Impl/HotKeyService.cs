/*
 * Keeps a list of hot-key handlers and keeps the key intercept service listening for each key and
 * modifier pair that any registered handler lists. Registering starts interception for pairs that
 * are not yet intercepted. A key press runs OnHotKey, which calls every handler listing that pair.
 * Unregistering stops interception only for pairs that no remaining handler lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.Services.Impl
{
    public class HotKeyService : IHotKeyService
    {
        private readonly List<IHotKeyHandler> _handlers;
        private readonly IKeyInterceptService _keyInterceptService;

        public HotKeyService(IKeyInterceptService keyInterceptService)
        {
            _handlers = new List<IHotKeyHandler>();
            _keyInterceptService = keyInterceptService;
        }

        /// <summary>
        /// Registering the same handler twice is ignored, and the handler is returned either way.
        /// </summary>
        public IHotKeyHandler Register(IHotKeyHandler handler)
        {
            if (!_handlers.Contains(handler))
            {
                AddHandler(handler);
            }
            return handler;
        }

        public void Unregister(IHotKeyHandler handler)
        {
            if (_handlers.Contains(handler))
            {
                RemoveHandler(handler);
            }
        }

        private void AddHandler(IHotKeyHandler handler)
        {
            _handlers.Add(handler);

            foreach (var hotKey in handler.GetHotKeys())
            {
                // Checking first keeps a single interception per pair even when several handlers
                // share it. The one callback then dispatches to all of them.
                if (!_keyInterceptService.IsKeyIntercepted(hotKey.Key, hotKey.Modifiers))
                {
                    _keyInterceptService.BeginInterceptKey(hotKey.Key, hotKey.Modifiers, () =>
                    {
                        OnHotKey(hotKey);
                    });
                }
            }
        }

        private void RemoveHandler(IHotKeyHandler handler)
        {
            // Removing the handler first matters: IsHotKeyHandled then sees only the other
            // handlers, so a pair is released only when no one else still lists it.
            _handlers.Remove(handler);

            foreach (var hotKey in handler.GetHotKeys())
            {
                if (!IsHotKeyHandled(hotKey))
                {
                    _keyInterceptService.EndInterceptKey(hotKey.Key, hotKey.Modifiers);
                }
            }
        }

        private void OnHotKey(HotKey hotKey)
        {
            // Matches are gathered before any handler runs, so _handlers is not being enumerated
            // if a handler registers or unregisters from inside HandleHotKey.
            var matchingHandlers = new List<IHotKeyHandler>();

            foreach (var handler in _handlers)
            {
                foreach (var handlerHotKey in handler.GetHotKeys())
                {
                    if (handlerHotKey.Key == hotKey.Key && handlerHotKey.Modifiers == hotKey.Modifiers)
                    {
                        matchingHandlers.Add(handler);
                        // Stops at the first match, so a handler that lists the same pair twice is
                        // called only once.
                        break;
                    }
                }
            }

            foreach (var matchingHandler in matchingHandlers)
            {
                matchingHandler.HandleHotKey(hotKey);
            }
        }

        private bool IsHotKeyHandled(HotKey hotKey)
        {
            foreach (var handler in _handlers)
            {
                foreach (var handlerHotKey in handler.GetHotKeys())
                {
                    if (handlerHotKey.Key == hotKey.Key && handlerHotKey.Modifiers == hotKey.Modifiers)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
