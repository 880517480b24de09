namespace PelteMex.Atom
{
    /// <summary>
    /// The platform's gaze interaction: the regions it watches (one per screen model item) and the
    /// switch that selects.
    /// </summary>
    public interface IGazeInteractionHelper
    {
        void Initialize(InputHandler inputMethod, LWData.UserSettings settings);
        void AddRegionForItem(IScreenModelItem item);
        void ClearAll();
        void SwitchPressed();
        void SwitchReleased();
    }
}
