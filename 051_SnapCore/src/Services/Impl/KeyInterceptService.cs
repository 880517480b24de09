/*
 * Lets callers bind a handler to one key-and-modifiers combination and runs that handler when the
 * keyboard service reports the combination pressed. Registrations live in a list that is searched
 * linearly. The service is subscribed to KeyDownEvent only while the list is non-empty: the
 * subscription is added with the first registration and removed with the last. Registering a
 * combination that already exists replaces its handler instead of adding a second entry.
 */
using System;
using System.Collections.Generic;

namespace Snap.Core.Services.Impl
{
    public class KeyInterceptService : IKeyInterceptService
    {
        public KeyInterceptService(IKeyboardService keyboardService)
        {
            _keyboardService = keyboardService;
            _interceptedKeys = new List<KeyData>();
        }
        public void BeginInterceptKey(KeyCode key, KeyModifier modifiers, Action handler)
        {
            if ( TryFindKey(key, modifiers, out KeyData foundKey))
            {
                foundKey.Handler = handler;
                return;
            }

            if(_interceptedKeys.Count == 0)
                _keyboardService.KeyDownEvent += OnKeyPressed;

            _interceptedKeys.Add(new KeyData
            {
                Key = key,
                Modifiers = modifiers,
                Handler = handler
            });
        }

        public void EndInterceptKey(KeyCode key, KeyModifier modifiers)
        {
            if (TryFindKey(key, modifiers, out KeyData foundKey))
            {
                _interceptedKeys.Remove(foundKey);
                if (_interceptedKeys.Count == 0)
                    _keyboardService.KeyDownEvent -= OnKeyPressed;
            }
        }

        public bool IsKeyIntercepted(KeyCode key, KeyModifier modifiers)
        {
            return TryFindKey(key, modifiers, out KeyData foundKey);
        }

        private bool TryFindKey(KeyCode key, KeyModifier modifiers, out KeyData data)
        {
            foreach (var keyData in _interceptedKeys)
            {
                // Modifiers must match exactly, so a registration does not fire when extra
                // modifiers are held.
                if(keyData.Key == key && keyData.Modifiers == modifiers)
                {
                    data = keyData;
                    return true;
                }
            }
            data = null;
            return false;
        }

        private void OnKeyPressed(object sender, IKeyEvent args)
        {
            // A handler may be null, since registration does not reject null.
            if (TryFindKey(args.Key, args.Modifiers, out KeyData key))
                key.Handler?.Invoke();

        }
        private readonly List<KeyData> _interceptedKeys;
        private readonly IKeyboardService _keyboardService;

        private class KeyData
        {
            public KeyCode Key { get; set; } 
            public KeyModifier Modifiers { get; set; } 
            public Action Handler { get; set; } 
        }
    }
}
