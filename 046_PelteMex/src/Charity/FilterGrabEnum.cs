namespace Charity
{
    /// <summary>
    /// Whether a filter entry names a tag core that already exists or one to create on the spot.
    /// </summary>
    public enum FilterGrabEnum
    {
        Existing,
        New
    }
}
