namespace Snap.Core.Commands;

// Generic command handler that acts as an action delegate. A command handler knows how to execute
// the command represented by a command object and summarized by the types that derive from
// CommandHandler<T>.

public abstract class CommandHandler<T> : CommandHandler
{
    /// <summary>
    /// The argument type is chosen by each command, for example IPageSet for page set commands.
    /// </summary>
    public abstract void Execute(T arg);
}
