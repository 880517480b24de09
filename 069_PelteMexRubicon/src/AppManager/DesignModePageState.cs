/*
 * Holds an optional per-page zoom; null means none is stored.
 */
namespace PelteMex.Rubicon.AppManager
{
    public class DesignModePageState
    {
        public float? Zoom { get; set; }

        public DesignModePageState()
        {

        }
    }
}
