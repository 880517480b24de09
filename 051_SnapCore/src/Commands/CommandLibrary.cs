using System;
using System.Collections.Generic;
using System.Reflection;
namespace Snap.Core.Commands
{
    /// <summary>
    /// The command library
    /// </summary>
    public class CommandLibrary
    {
        private readonly Dictionary<CommandCategoryType, CommandCategory> _categories;
        /// <summary>
        /// The base type itself and any intermediate subclasses also pass this filter; only the
        /// CommandAttribute check below excludes them.
        /// </summary>
        private readonly TypeInfo _baseType = typeof(CommandHandler).GetTypeInfo();
        private readonly Type _categoryType = typeof(CommandCategoryType);

        /// <summary>
        /// Create an instance of a command library
        /// </summary>
        public CommandLibrary()
        {
            _categories = new Dictionary<CommandCategoryType, CommandCategory>();
            // The constructor registers the commands in this library's own assembly; further
            // assemblies can be added by calling AddCommands again.
            AddCommands(typeof(CommandLibrary).GetTypeInfo().Assembly);
        }

        /// <summary>
        /// All the categories
        /// </summary>
        public IEnumerable<CommandCategory> Categories => _categories.Values;

        /// <summary>
        /// Add commands from this assembly
        /// </summary>
        /// <param name="assembly"></param>
        public void AddCommands(Assembly assembly)
        {
            // Both lists are reused for every handler type and emptied after each command is
            // built.
            List<CommandCategory> categoriesForCurrentType = new List<CommandCategory>();
            List<CommandParameter> parameters = new List<CommandParameter>();

            // loop over all the defined types in the provided assembly
            foreach (TypeInfo type in assembly.DefinedTypes)
            {
                // if the type is derived from the command handler base
                if (_baseType.IsAssignableFrom(type))
                {
                    // get the command attribute for this type
                    CommandAttribute commandAttribute = type.GetCustomAttribute(typeof(CommandAttribute), false) as CommandAttribute;
                    // inherit is false, so an attribute on a base class does not register a
                    // derived handler.
                    if (commandAttribute == null || commandAttribute.Hidden) continue;

                    // at this point:
                    // 1. the command handler type is derived from CommandHandler
                    // 2. the command handler type has a CommandAttribute
                    // 3. the command handler type is not marked hidden

                    // loop over all the flags in the Category of the command attribute
                    foreach (CommandCategoryType c in Enum.GetValues(typeof(CommandCategoryType)))
                    {
                        // Category is a flags value. A command is placed in every defined category
                        // that shares a bit with it, including defined combined values. The zero
                        // value never matches.
                        if ((c & commandAttribute.Category) != 0)
                        {
                            // we have a category for this command

                            CommandCategory category = null;
                            // Categories are created lazily, so a category appears only once a
                            // visible command uses it.
                            if (!_categories.TryGetValue(c, out category)) // check if the category exists
                            {
                                // otherwise create a new one

                                // find the category type
                                var field = _categoryType.GetRuntimeField(c.ToString());
                                // An enum value whose field cannot be found, or that has no
                                // CommandCategoryTypeAttribute, creates no category. The command
                                // is skipped for that flag but can still land in the others.
                                if (field == null) continue;
                                CommandCategoryTypeAttribute categoryTypeAttribute = field.GetCustomAttribute(typeof(CommandCategoryTypeAttribute), false) as CommandCategoryTypeAttribute;
                                if (categoryTypeAttribute == null) continue;

                                // make a new category using string resource name key
                                // and the attribute category
                                category = new CommandCategory(categoryTypeAttribute.NameKey, c);
                                // The category is keyed by the enum value, so later commands with
                                // the same flag reuse it.
                                _categories.Add(c, category);
                            }

                            // add the category to commands to add command to it
                            categoriesForCurrentType.Add(category);
                        }
                    }

                    // at this point we've placed the command into a set of categories

                    if (categoriesForCurrentType.Count > 0)
                    {
                        // fetch the parameters and add to each command
                        foreach (PropertyInfo p in type.DeclaredProperties)
                        {
                            // DeclaredProperties covers only properties declared on this type, so
                            // parameters defined on a base handler are not listed.
                            CommandParameterAttribute param = p.GetCustomAttribute(typeof(CommandParameterAttribute), false) as CommandParameterAttribute;
                            if (param != null)
                            {
                                parameters.Add(new CommandParameter(param.NameKey, param.DescriptionKey, param.EditorType));
                            }
                        }
                        // at this point we've fetched all the parameters for the command

                        // add the command to all categories
                        Command command = new Command(commandAttribute.NameKey, commandAttribute.DescriptionKey, type.AsType(), parameters, commandAttribute.Scope);
                        // One Command instance is shared by every category it belongs to.
                        foreach (CommandCategory category in categoriesForCurrentType)
                        {
                            // place in category
                            category.AddCommand(command);
                        }

                        // clean up
                        parameters.Clear();
                        // The lists are cleared only after the Command constructor has copied the
                        // parameters; clearing earlier would leave the command with none.
                        categoriesForCurrentType.Clear();
                    }
                }
            }
        }
    }
}
