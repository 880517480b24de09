namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// The category of a page set.
    /// </summary>
    public enum PageSetCategory
    {
        /// <summary>
        /// Blank sits at 100, apart from the consecutive 0 to 6 range; a category numbered 7 onward
        /// does not collide with it.
        /// </summary>
        CoreFirst = 0,
        MotorPlanning = 1,
        Express = 2,
        Aphasia = 3,
        Text = 4,
        PODD = 5,
        Gateway = 6,
        Blank = 100,
        ParticipationOutcomes = 7,
        CommunicationPageSetGeneral = 8,
        Alphabet = 9,
        Developer = 10
    }

    /// <summary>
    /// The speaking gender of a page set.
    /// </summary>
    public enum PageSetSpeakingGender
    {
        Unspecified = 0,
        Male = 1,
        Female = 2
    }

    /// <summary>
    /// The symbol type used by a page set.
    /// </summary>
    public enum PageSetSymbolType
    {
        /// <summary>
        /// PCS_InContext is its own value, not a flag added to PCS.
        /// </summary>
        None = 0,
        PCS = 1,
        METACOM = 2,
        PCS_InContext = 3,
        Objects
    }

    /// <summary>
    /// The kind of a user's communication.
    /// </summary>
    public enum UserCommunicationType
    {
        Unspecified = 0,
        Symbols = 1,
        Text = 2,
        Aphasia = 3,
        BlankTemplate = 4,
        AAC = 5
    }
}
