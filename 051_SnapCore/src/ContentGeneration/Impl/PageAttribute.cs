/*
 * Declares page flags as powers of two from 1 to 1024. None is int.MinValue, the sign bit, so
 * combining it with other flags keeps bit 31 set.
 */
using System;
using Snap.Core.Common;

namespace Snap.Core.ContentGeneration.Impl
{
    [Flags]
    public enum PageAttribute
    {
        None = int.MinValue,
        CreateOnce = 1,
        ReplicateFinalPage = 2,
        ReplicateFinalRow = 4,
        ReplicateFinalCol = 8,
        DoNotGenerateLayouts = 16,
        LclId = 32,
        Prefix = 64,
        AltPrefix = 128,
        Suffix = 256,
        KeepTemplateTitle = 512,
        KeepTemplatePageImage = 1024,
    }
}
