/*
 * Internal enum of three message bar symbol themes, with Latin as 0.
 */
namespace Snap.Core.EntityModel
{
    internal enum MessageBarSymbolTheme
    {
        Latin,
        Cyrillic,
        RightToLeft
    }
}
