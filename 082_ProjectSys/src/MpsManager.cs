namespace ProjectSys
{
    /// <summary>
    /// An open project file: its pages and the media it embeds.
    /// </summary>
    public class MpsManager : DataManager.DataManager
    {
        public MpsMediaCacheManager MediaManager { get; } = new MpsMediaCacheManager();
    }
}
