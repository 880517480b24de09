using Snap.Core.EntityModel;

namespace Snap.Core.Commands
{
    /// <summary>
    /// A command that marks the button it is on (e.g. with a navigate or visit icon); Button joins
    /// the flags of all its commands.
    /// </summary>
    public interface ICommandFlagsProvider
    {
        ButtonCommandFlags CommandFlags { get; }
    }
}
