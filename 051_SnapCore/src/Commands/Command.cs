using System;
using System.Collections.Generic;
using System.Linq;
namespace Snap.Core.Commands
{
    /// <summary>
    /// This class is an immutable holder of the information necessary to manipulate commands
    /// </summary>
    public sealed class Command
    {
        private readonly List<CommandParameter> _parameters;
        private readonly Type _type;

        /// <summary>
        /// Create a command instance
        /// </summary>
        public Command(string nameKey, string descriptionKey, Type type, IEnumerable<CommandParameter> parameters, CommandScope scope)
        {
            NameKey = nameKey;
            DescriptionKey = descriptionKey;
            _type = type;
            // The parameters are copied here because CommandLibrary reuses and clears the list it
            // passes in straight after building each command.
            _parameters = parameters.ToList();
            Scope = scope;
        }

        /// <summary>
        /// The localized string resource key for the name of the command
        /// </summary>
        public string NameKey { get; }

        /// <summary>
        /// The localized string resource key for the description of the command
        /// </summary>
        public string DescriptionKey { get; }

        /// <summary>
        /// The supported parameters for this command
        /// </summary>
        public IEnumerable<CommandParameter> CommandParameters => _parameters;

        /// <summary>
        /// Gets the number of supported parameters for this command
        /// </summary>
        public int ParameterCount => _parameters?.Count ?? 0;

        /// <summary>
        /// The command scope for this command
        /// </summary>
        public CommandScope Scope { get; }

        /// <summary>
        /// Creates a new handler on every call, through the public parameterless constructor of the
        /// stored type.
        /// </summary>
        public CommandHandler FactoryCommandHandler()
        {
            // Throws if the type has no public parameterless constructor, or if it does not derive
            // from CommandHandler.
            return (CommandHandler)Activator.CreateInstance(_type);
        }
    }
}
