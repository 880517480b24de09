/*
 * Declares bit flags for buttons, covering autofill, next, indexing, links and template labels.
 * Named flags use bits 0 to 14, while None is int.MinValue, so it sets bit 31 rather than being
 * zero.
 */
using System;

namespace Snap.Core.ContentGeneration.Impl
{
    [Flags]
    public enum BtnAttribute
    {
        None = int.MinValue,
        AutofillPage = 1 << 0,
        AutofillRow = 1 << 1,
        AutofillCol = 1 << 2,
        Next = 1 << 3,

        Index0 = 1 << 4,
        Index1 = 1 << 5,
        Index2 = 1 << 6,
        Index3 = 1 << 7,

        CollectionLink = 1 << 8,

        LclId = 1 << 9,
        LinkToEmptyPage = 1 << 10,
        KeepTemplateLabel = 1 << 11,
        KeepTemplateImage = 1 << 12,
        CultureCode = 1 << 13,
        DeleteLinkIfNoContent = 1 << 14
    }
}
