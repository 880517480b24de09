using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Snap.Core.Commands
{
    /// <summary>
    /// This class is an immutable holder of the information necessary to manipulate command categories
    /// </summary>
    public sealed class CommandCategory: IGrouping<CommandCategoryType, Command>
    {
        /// <summary>
        /// Commands are kept in the order they are added.
        /// </summary>
        private readonly List<Command> _commands;

        /// <summary>
        /// Create a command category instance
        /// </summary>
        public CommandCategory(string nameKey, CommandCategoryType category)
        {
            NameKey = nameKey;
            CategoryType = category;
            _commands = new List<Command>();
        }

        /// <summary>
        /// The localized string resource key for the name of the command category
        /// </summary>
        public string NameKey { get; }

        /// <summary>
        /// The command category type
        /// </summary>
        public CommandCategoryType CategoryType { get; }

        /// <summary>
        /// The supported commands in this category
        /// </summary>
        public IEnumerable<Command> Commands => _commands;

        /// <summary>
        /// Enumerating the category as an IGrouping yields the same commands as Commands.
        /// </summary>
        public IEnumerator<Command> GetEnumerator()
        {
            return _commands.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator forwards to the generic one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets the collection's key value.
        /// </summary>
        public CommandCategoryType Key => CategoryType;

        /// <summary>
        /// Add a supported command to this category
        /// </summary>
        /// <param name="command"></param>
        public void AddCommand(Command command)
        {
            // Duplicates are not checked, so adding the same command twice lists it twice.
            _commands.Add(command);
        }
    }
}
