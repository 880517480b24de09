using System;

namespace Snap.Core.ContentGeneration.Impl
{
    // These limits are intended to provide a cap on setting SnapContext limits to
    // prevent users from generating nonsense limits which COULD blow up memory, etc..
    [Flags]
    internal enum EnumLimits
    {
        /// <summary>
        /// The only member; it holds the sign bit, so default(EnumLimits), which is 0, has no name.
        /// </summary>
        InvalidEnum = int.MinValue,
    }
}
