using System;

namespace WinRT
{
    /// <summary>
    /// Interface identifiers of the base COM and Windows Runtime interfaces.
    /// </summary>
    internal static class InterfaceIIDs
    {
        public static readonly Guid IInspectable_IID = new Guid("AF86E2E0-B12D-4C6A-9C5A-D7AA65101E90");
    }
}
