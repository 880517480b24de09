/*
 * Turns a mouse event plus a data helper into a drag event carrying the current modifier keys and
 * the mouse position, with move, copy and scroll as both allowed and resulting effects.
 */
using PelteMex.AtlasCore.Base.Input;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input
{
    public static class DragEventConverter
    {
        public static DragEventArgs ToEventArgs(MouseEvent args, DataObjectHelper doh)
        {
            return new DragEventArgs(doh, 
                (int)(KeyState.ModifierKeys), 
                args.X, 
                args.Y, 
                DragDropEffects.Move | DragDropEffects.Copy | DragDropEffects.Scroll, // What are allowed for effects
                DragDropEffects.Move | DragDropEffects.Copy | DragDropEffects.Scroll  // final effect
                );
        }
    }
}
