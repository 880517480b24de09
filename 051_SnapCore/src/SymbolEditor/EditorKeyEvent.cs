/*
 * Holds the key and modifiers of one key event, in the IKeyEvent form that EditorTool.OnKeyDown
 * and OnKeyUp receive.
 */
using Snap.Core.Services;
using Snap.Core.SymbolEditor.Models.Elements;
using Snap.Core.SymbolEditor.Models.Layers;
using Snap.Core.SymbolEditor.Models.Tools;

namespace Snap.Core.SymbolEditor
{
    public class EditorKeyEvent : IKeyEvent
    {
        public EditorKeyEvent(KeyCode key, KeyModifier modifier)
        {
            Key = key;
            Modifiers = modifier;
        }

        public KeyCode Key { get; }

        public bool Repeat { get; }

        public KeyModifier Modifiers { get; }
    }
}
