using System;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// What a button's commands do, joined from every ICommandFlagsProvider command; stored in the
    /// Button table's CommandFlags column.
    /// </summary>
    [Flags]
    public enum ButtonCommandFlags
    {
        None = 0,
        HasCommands = 1 << 0,
        NavigateIcon = 1 << 1,
        NavigateBackIcon = 1 << 2,
        VisitIcon = 1 << 3,
        AtlasIcon = 1 << 4,
        SerializedCommands = 1 << 5
    }
}
