namespace PelteMex.Atom
{
    /// <summary>
    /// What a setting handed to a script event holds: the atom that raised it, whether the
    /// handler cancels it, and the buddy flag of a highlight change.
    /// </summary>
    public enum EventObjectType
    {
        EventSender,
        Cancel,
        IsBuddyChange
    }
}
