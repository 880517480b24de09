using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.EventTracking.UserEvents;
using Snap.Core.GoogleAuthorization;
using Snap.Core.ProductManagement;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Access;
using Briteza.LanguageModel.Core;
using Snap.Core.Atlas.Interfaces;

namespace Snap.Core.Services
{
    /// <summary>
    /// A user describes one complete collection of a user's activities so that they may be
    /// backed up, restored, and migrated automatically.
    /// Architecturally, snap is effectively a single user application but to the user may have multiple
    /// users.  Each user has dedicated application settings, page sets.
    /// </summary>
    public interface IUser : IPageSetManagement, ICredentialsStore, ILanguageModelProvider
    {
        /// <summary>
        /// Identifies this user among IUserService.Users.
        /// </summary>
        IUserDescriptor Descriptor { get; }
        /// <summary>
        /// Provides authoritative information regarding the product 
        /// here is this user's digital rights
        /// 
        /// NB: Previously this was exposed as a property on ISnapProductCore and the liberal and vague
        ///   usage of the term "IProductSource" here and elsewhere may later become more precise
        ///   and tie to the actual interface of ISnapProductCore.  So for now, the source of the
        ///   information is made available here rather than via dependency injections that attempt to
        ///   retrieve the active user.
        /// </summary>
        IProductSource ProductSource { get; }
        UserSettings Settings { get; }
        /// <summary>
        /// Only the type is settable; state and the access method itself are read-only and follow
        /// from it.
        /// </summary>
        AccessMethodType AccessMethodType { get; set; }
        AccessMethodState AccessMethodState { get; }
        IAccessMethod AccessMethod { get; }
        IVoiceCollection SpeechVoices { get; }
        IVoiceCollection AudioFeedbackVoices { get; }
        bool NavigationTypeInConflict { get; }
        bool IsLoggedIn { get; }
        OnExternalQuadaDorLogin ExternalQuadaDorLogin { get; set; }
        IReadOnlyList<Voice> GetAllVoices();
        IPageSetDescriptor UpdatePageSetFriendlyNameAndDescription(IPageSetDescriptor pageSetDescriptor, string friendlyName, string description);
        /// <summary>
        /// Looks a page set up by its UniqueId.
        /// </summary>
        IPageSetDescriptor GetPageSetDescriptor(Guid uniqueId);
        /// <summary>
        /// Clears learned predictions only; page sets and settings stay.
        /// </summary>
        void ResetLearnedPredictions();
        ISyncPermissionsCache SyncPermissionsCache { get; }
        bool ButtonUsageModelingMode { get; set; }
        ButtonUsageCountViewMode ButtonUsageCountViewMode { get; set; }
        /// <summary>
        /// Together with ButtonUsageCountPeriodEnd, this bounds the period used for button usage
        /// counts.
        /// </summary>
        DateTime ButtonUsageCountPeriodStart { get; set; }
        DateTime ButtonUsageCountPeriodEnd { get; set; }

        IQuadaDorUserEventTracker EventTracker { get; }
        GoogleAuthorizer GoogleAuthorizer { get; }
        
        IAtlasLibraryService AtlasLibraryService { get; }

        VisualTimerModel VisualTimer { get; }

        event OnLoginStateChanged LoginStateChanged;
        /// <summary>
        /// All account calls accept a cancellation token except logout.
        /// </summary>
        Task<QuadaDorLoginToken> GetQuadaDorTokenAsync(CancellationToken ct = default(CancellationToken));
        Task<QuadaDorLoginToken> LoginToQuadaDorAsync(String usernameOrEmail, String password, CancellationToken ct = default(CancellationToken));
        /// <summary>
        /// clearEmail and clearPassword default to false, so logging out keeps stored credentials
        /// unless asked.
        /// </summary>
        Task LogoutOfQuadaDor(bool clearEmail = false, bool clearPassword = false);
        /// <summary>
        /// The bool result says whether the user ends up logged in.
        /// </summary>
        Task<bool> EnsureUserLoggedIn(CancellationToken ct = default(CancellationToken));
        Task CreateQuadaDorAccountAsync(string emailAddress, string password, CancellationToken ct = default(CancellationToken));
        Task ResetQuadaDorPasswordAsync(string emailAddress, CancellationToken ct = default(CancellationToken));
        Task RefreshProductClaimsAsync(CancellationToken ct = default(CancellationToken));
        /// <summary>
        /// This overload refreshes one page set's entry and returns its info; the parameterless one
        /// refreshes the whole cache and returns nothing.
        /// </summary>
        Task<OperationResult<SyncPermissionsInfo>> UpdateSyncPermissionsCacheAsync(Guid pageSetGuid, CancellationToken ct = default(CancellationToken));
        Task UpdateSyncPermissionsCacheAsync(CancellationToken ct = default(CancellationToken));
    }
}
