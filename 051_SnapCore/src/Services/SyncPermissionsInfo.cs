/*
 * Carries one sync permissions lookup result: sync state, current sync value, authorization, owner
 * and the users with permissions. IsOwner matches a name against the owner's email or username,
 * ignoring case.
 */
using Snap.Core.Common;
using System;
using System.Collections.Generic;
using Snap.Core.EntityModel;

namespace Snap.Core.Services
{
    public class SyncPermissionsInfo
    {
        public SyncState State { get; set; }
        public string CurrentSyncValue { get; set; }
        public bool AuthorizedForSync { get; set; }
        public QuadaDorUser Owner { get; set; }
        public IReadOnlyList<QuadaDorUser> SyncPermissions { get; set; }

        public bool IsOwner(string usernameOrEmail)
        {
            // With no known owner, no name counts as the owner.
            if (Owner == null)
                return false;

            return string.Equals(Owner.Email, usernameOrEmail, StringComparison.OrdinalIgnoreCase) || string.Equals(Owner.Username, usernameOrEmail, StringComparison.OrdinalIgnoreCase);
        }
    }
}
