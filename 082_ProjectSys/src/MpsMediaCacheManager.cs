namespace ProjectSys
{
    /// <summary>
    /// The media (images, sounds, video) a project embeds or links, looked up by reference name.
    /// </summary>
    public class MpsMediaCacheManager
    {
    }
}
