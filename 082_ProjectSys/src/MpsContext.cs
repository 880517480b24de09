namespace ProjectSys
{
    /// <summary>
    /// A running project as its atoms and scripts see it: the project manager and its media.
    /// </summary>
    public class MpsContext
    {
        private readonly MpsManager _manager;

        public MpsContext(MpsManager manager)
        {
            _manager = manager;
        }

        public MpsMediaCacheManager MediaManager => _manager?.MediaManager;
    }
}
