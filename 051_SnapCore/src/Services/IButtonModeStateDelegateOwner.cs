using Snap.Core.EntityModel;

namespace Snap.Core.Services
{
    /// <summary>
    /// Gives each button its mode state delegate and handles a button used in its mode.
    /// </summary>
    public interface IButtonModeStateDelegateOwner
    {
        IButtonModeStateDelegate GetButtonModeStateDelegate(Button button);

        void PerformButtonModeAction(Button button);
    }
}
