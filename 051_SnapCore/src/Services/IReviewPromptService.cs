using System;

namespace Snap.Core.Services
{
    /// <summary>
    /// Issues the prompt to the user to see if they want to review the app on the App Store (iOS)
    /// or the platform-app store on Android.  The operating system under the hood controls the cadence
    /// of how many times the user is prompted
    /// </summary>
    public interface IReviewPromptService
    {
        /// <summary>
        /// On Android, the GPlayServices layer handles the display prompting policy after calling
        /// startReviewFlowAsync.  On iOS, the operating system determines when the review prompt
        /// is actually fired.
        /// </summary>
        void RequestReview();
        /// <summary>
        /// Used in calculations for determining when to request a review prompt
        /// on the first day of rollout to the AppStore
        /// </summary>
        /// <returns></returns>
        DateTime GetEstimatedAppInstallTimeUtc();
    }
}
