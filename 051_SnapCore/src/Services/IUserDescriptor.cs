/*
 * Identifies a user by Guid, friendly name and folder path, with equality.
 */
using System;

namespace Snap.Core.Services
{
    public interface IUserDescriptor : IEquatable<IUserDescriptor>
    {
        Guid UniqueId { get; }
        string FriendlyName { get; }
        string UserFolderPath { get; }
    }
}
