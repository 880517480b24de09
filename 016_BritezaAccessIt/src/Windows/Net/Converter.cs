/*
 * Converts text to keyboard events, always with the Windows keyboard helper and either the default
 * layout or one chosen by enum. Both public methods pass to a private overload that returns null
 * instead of events when the helper or layout is missing.
 */
using System;
using System.Collections.Generic;
using Briteza.AccessIt.Keyboards;

namespace Briteza.AccessIt.Windows.Net
{
    public enum AccessItKeyboardLayout
    {
        Default,
        US_Qwerty,
        UK_Qwerty,
    }
    public class Converter
    {
        public static IEnumerable<KeyboardEvent> GetKeyboardEvents(string text)
        {
            var helper = KeyboardHelpers.Windows;
            var layout = KeyboardLayouts.Default;
            return GetKeyboardEvents(text, helper, layout);
        }

        public static IEnumerable<KeyboardEvent> GetKeyboardEventsForLayout(string text, AccessItKeyboardLayout layoutType)
        {
            var helper = KeyboardHelpers.Windows;
            var layout = LayoutFactory(layoutType);

            return GetKeyboardEvents(text, helper, layout);
        }

        /// <summary>
        /// Unrecognised values, including Default itself, fall back to the default layout.
        /// </summary>
        static IKeyboardLayout LayoutFactory(AccessItKeyboardLayout layout)
        {
            return layout switch
            {
                AccessItKeyboardLayout.US_Qwerty =>  KeyboardLayouts.USQwerty,
                AccessItKeyboardLayout.UK_Qwerty => KeyboardLayouts.UKQwerty,
                _ => KeyboardLayouts.Default,
            };
        }

        static IEnumerable<KeyboardEvent> GetKeyboardEvents(string text, IKeyboardHelper helper, IKeyboardLayout layout)
        {

            if (helper != null && layout != null)
            {
                return layout.GetKeyboardEvents(text, helper);
            }

            // Callers get null here, not an empty sequence, and must check for it.
            return null;

        }
        
    }
}
