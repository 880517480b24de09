using Snap.Core.EntityModel;

namespace Snap.Core.Commands
{
    /// <summary>
    /// A command that owns the button properties it fills in (see ButtonPropertyOwnership).
    /// </summary>
    public interface IButtonPropertyOwnershipSource
    {
        ButtonPropertyOwnership PropertyOwnership { get; }
    }
}
