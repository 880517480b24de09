using System;

namespace Snap.Core.Common
{
    /// <summary>
    /// One-time things the program has done or shown on this device (stored in the global
    /// settings' breadcrumbs), so they are not repeated. EulaShownAtStartup, which Setup reads
    /// before offering the EULA, is the flag accepting it sets.
    /// </summary>
    [Flags]
    public enum BreadcrumbFlags
    {
        None = 0,
        IsFirstTimeRun = 1 << 0,
        EulaOk2021 = 1 << 2,
        EulaShownAtStartup = EulaOk2021,
        LightbulbAnnouncementSeen = 1 << 3,
        HasShownFirstTimeEnabledInfo = 1 << 4,
        HasShownShortVocabFilterInfoDialog = 1 << 5,
        VocabPlannerQuickAdd = 1 << 6,
        ReplacementColorFeedbackWasPrompted = 1 << 7,
        EulaMsEmbeddedOk2026 = 1 << 8
    }
}
