/*
 * Holds a prechecked user restore: its validity, unresolved conflicts, temporary folder, user
 * identity and settings version, and login token, and lets callers validate a new name and resolve
 * conflicts by overwriting or renaming; it is disposable.
 */
using System;
using System.Collections.Generic;

namespace Snap.Core.Services
{
    public interface IUserRestoreState : IDisposable
	{
	    UserRestoreValidity ValidityResult { get; }

	    IEnumerable<UserRestoreConflict> UnresolvedConflicts { get; }
		
	    string TempRestoreFolder { get; }
	    Guid UserGuid { get; set; }
		string UserFriendlyName { get; }
		Version UserSettingsVersion { get; }

	    Common.QuadaDorLoginToken QuadaDorLoginToken { get; }
		bool OverwriteUser { get; }
		string NewUserName { get; }
		Common.NameValidationResult ValidateNewUserName(string newUserName);
		void ResolveUserConflict(bool overwriteUser, string newUserName = null);
		void ResolveUserNameConflict(string newUserName);
	}
}
