using System;
using Snap.Core.Common;
using Snap.Core.EntityModel;

namespace Snap.Core.Commands
{
    /// <summary>
    ///     Attribute that can be placed on enumeration fields so they can later be reflected.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public sealed class CommandCategoryTypeAttribute : Attribute
    {
        // Localization key for the name of the category.

        private readonly string _nameKey;

        /// <summary>
        ///     Constructs an attribute that can be placed on enumeration fields so they can later be reflected.
        /// </summary>
        /// <param name="nameKey">Localization key for the category.</param>
        public CommandCategoryTypeAttribute(string nameKey)
        {
            // This is a localization key, not display text.
            _nameKey = nameKey;
        }

        /// <summary>
        ///     Gets the name key.
        /// </summary>
        public string NameKey => _nameKey;
    }

    /// <summary>
    ///     Attribute that can be placed on a command handler class, to be used at runtime to specify features about the
    ///     command itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class CommandAttribute : Attribute
    {
        /// <summary>
        ///     Constructs an attribute that can be placed on command handler classes, to define properties of command handlers.
        /// </summary>
        /// <param name="nameKey">The name of the name resource key within the localization files</param>
        /// <param name="descriptionKey">The name of the description resource key within the localization files</param>
        /// <param name="category">The category of the command</param>
        /// <param name="hidden">Whether the command is hidden or not in the Command Editor</param>
        /// <param name="scope">Scope of the command, default value is the system level;</param>
        public CommandAttribute(string nameKey, string descriptionKey, CommandCategoryType category,
            bool hidden = false, CommandScope scope = CommandScope.System)
        {
            // The attribute is not inherited, and CommandHandler reads it only from the handler's
            // own type, so each concrete handler must declare it. Hidden defaults to false, so a
            // command is listed unless it opts out.
            NameKey = nameKey;
            DescriptionKey = descriptionKey;
            Category = category;
            Hidden = hidden;
            Scope = scope;
        }

        /// <summary>
        ///     Gets the name key for the command.
        /// </summary>
        public string NameKey { get; }

        /// <summary>
        ///     Gets the description key for the command.
        /// </summary>
        public string DescriptionKey { get; }

        /// <summary>
        ///     Gets the category for the command.
        /// </summary>
        public CommandCategoryType Category { get; }

        /// <summary>
        ///     Gets whether the command is hidden or not in the Command Editor.
        /// </summary>
        public bool Hidden { get; }

        /// <summary>
        /// Defaults to System when not given.
        /// </summary>
        public CommandScope Scope { get; }
    }

    /// <summary>
    ///     Attribute that can be placed on command handler class read/write properties to indicate whether the properties are
    ///     configurable
    ///     through a UI, and if so, what the label should be and how the UI should appear.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class CommandParameterAttribute : Attribute
    {
        /// <summary>
        /// Fixed at construction, so an attribute instance never changes.
        /// </summary>
        private readonly string _descriptionKey;
        private readonly CommandParameterEditorType _editorType;
        private readonly string _nameKey;

        /// <summary>
        ///     Constructs an attribute that can be placed on command handler class read/write properties to indicate whether the
        ///     properties are
        ///     configurable
        ///     through a UI, and if so, what the label should be and how the UI should appear.
        /// </summary>
        /// <param name="nameKey">The name of the name resource key within the localization files</param>
        /// <param name="descriptionKey">The name of the description resource key within the localization files</param>
        /// <param name="editorType">The type of UI editor used to configure the property through a command editor</param>
        public CommandParameterAttribute(string nameKey, string descriptionKey, CommandParameterEditorType editorType)
        {
            // Both keys name localization resources, not display text. An overriding property must
            // carry the attribute again because only declared properties are scanned.
            _nameKey = nameKey;
            _descriptionKey = descriptionKey;
            _editorType = editorType;
        }

        /// <summary>
        ///     Gets the name key for the command parameter.
        /// </summary>
        public string NameKey => _nameKey;

        /// <summary>
        ///     Gets the description key for the command parameter.
        /// </summary>
        public string DescriptionKey => _descriptionKey;

        /// <summary>
        ///     Gets the editor type for the command parameter.
        /// </summary>
        public CommandParameterEditorType EditorType => _editorType;
    }

    /// <summary>
    ///     Attribute that can be placed on command handler classes for the purpose of executing commands at runtime.
    ///     Command editor applications should not list any commands with this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class RuntimeCommandAttribute : Attribute
    {
    }

    /// <summary>
    ///     Represents an instance of CommandParameterAttribute.
    /// </summary>
    public sealed class CommandParameter
    {
        /// <summary>
        /// Holds the same three values as CommandParameterAttribute but is not an attribute, so it
        /// can be built at runtime.
        /// </summary>
        private readonly string _descriptionKey;

        private readonly CommandParameterEditorType _editorType;

        private readonly string _nameKey;

        /// <summary>
        ///     Constructs a command parameter attribute that can be placed on command handler classes, to define parameters of
        ///     command handlers. Each parameter defines whether the property is configurable at runtime.
        ///     If so, it can be configured using the command editor.
        /// </summary>
        /// <param name="nameKey">The name of the name resource key within the localization files</param>
        /// <param name="descriptionKey">The name of the description resource key within the localization files</param>
        /// <param name="editorType">The editor type of the parameter.</param>
        public CommandParameter(string nameKey, string descriptionKey, CommandParameterEditorType editorType)
        {
            _nameKey = nameKey;
            _descriptionKey = descriptionKey;
            _editorType = editorType;
        }

        /// <summary>
        /// These have the same meaning as on CommandParameterAttribute.
        /// </summary>
        public string NameKey => _nameKey;
        public string DescriptionKey => _descriptionKey;
        public CommandParameterEditorType EditorType => _editorType;
    }
}
