/*
 * Holds the settings collected by the new-user wizard as a read-only bundle that is built once
 * through one of two constructors and only read afterwards. The first constructor describes a user
 * restore from a stream. It leaves name, voice, page set, grid and access method at their
 * defaults. The second constructor describes a new user or a page-set restore and leaves the
 * stream provider null. IsUserRestore is derived from that provider rather than stored, so it
 * tells which constructor was used, provided the first one got a non-null provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.Services.Impl;
using Briteza.Access;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    public class NewUserWizardInfo
    {
        /// <summary>
        /// Constructor for restoring user config, excluding page sets.
        /// </summary>
        public NewUserWizardInfo(Func<Stream> userRestoreStreamProvider, QuadaDorLoginToken loginToken, bool isDownload)
        {
            RestoreStreamProvider = userRestoreStreamProvider;
            QuadaDorLoginToken = loginToken;
            IsDownloadedRestore = isDownload;
        }

        /// <summary>
        /// Constructor for creating new users, users who restore user settings, and existing users restoring page sets.
        /// </summary>
        public NewUserWizardInfo(
            string name,
            QuadaDorLoginToken loginToken,
            NewUserWizardVoiceItem voice,
            PageSetInfo pageSet,
            bool isPageSetRestore,
            bool isSyncedPageSet,
            GridDimension gridDimension,
            AccessMethodType accessMethod,
            IEnumerable<DownloadableTtsVoiceInfo> cachedDownloadableVoices)
        {
            Name = name;
            QuadaDorLoginToken = loginToken;
            Voice = voice;
            PageSet = pageSet;
            IsPageSetRestore = isPageSetRestore;
            IsSyncedPageSet = isSyncedPageSet;
            GridDimension = gridDimension;
            AccessMethod = accessMethod;
            // A null list becomes an empty sequence so readers can enumerate it directly; the
            // restore constructor does not set this property, so it stays null there.
            CachedDownloadableVoices = cachedDownloadableVoices ?? Enumerable.Empty<DownloadableTtsVoiceInfo>();
        }

        public bool IsUserRestore => RestoreStreamProvider != null;
        public bool IsPageSetRestore { get; }
        public bool IsSyncedPageSet { get; }
        public Func<Stream> RestoreStreamProvider { get; }
        public PageSetInfo PageSet { get; }
        public string Name { get; }
        public QuadaDorLoginToken QuadaDorLoginToken { get; }
        public NewUserWizardVoiceItem Voice { get; }
        public GridDimension GridDimension { get; }
        public AccessMethodType AccessMethod { get; }
        public IEnumerable<DownloadableTtsVoiceInfo> CachedDownloadableVoices { get; }
        public bool IsDownloadedRestore { get; }
    }
}
