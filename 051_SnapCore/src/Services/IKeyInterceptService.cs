using System;

namespace Snap.Core.Services
{
    /// <summary>
    /// Allows internal components to receive events for key combinations when Snap is in the foreground or background
    /// </summary>
    public interface IKeyInterceptService
    {
        /// <summary>
        /// A key and modifier pair is the identity of an interception; EndInterceptKey and
        /// IsKeyIntercepted take that same pair.
        /// </summary>
        void BeginInterceptKey(KeyCode key, KeyModifier modifiers, Action handler);
        void EndInterceptKey(KeyCode key, KeyModifier modifiers);
        bool IsKeyIntercepted(KeyCode key, KeyModifier modifiers);
    }
}
