using System;

namespace PelteMex.Atom
{
    /// <summary>
    /// What a screen model of the targets an input method offers is built for: selectable atoms,
    /// drag sources and drop targets, group scanning, drag handling, and the temporary and
    /// permanent voice cues. The flags combine.
    /// </summary>
    [Flags]
    public enum ScreenModelFlags
    {
        None = 0,
        Selectable = 1,
        DragSource = 2,
        DragTarget = 4,
        GroupScan = 8,
        HandleDrag = 16,
        TempVoice = 32,
        PermVoice = 64
    }
}
