/*
 * Base for command handlers whose Execute takes no argument.
 */
using Newtonsoft.Json;

namespace Snap.Core.Commands;

public abstract class CommandHandlerGeneric : CommandHandler
{
    public abstract void Execute();
}
