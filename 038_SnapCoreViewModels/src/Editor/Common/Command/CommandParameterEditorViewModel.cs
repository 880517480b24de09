/*
 * Shared base for view models that edit one parameter of a command. PropertyViewModel reads and
 * writes the property given by PropertyInfo on the command, while the CommandParameterAttribute
 * supplies the editor type and the name and description keys that Localize turns into display
 * text. Subclasses can override FactorySubEditor to offer a nested editor; the base offers none.
 * The generic subclass adds a Value typed as T over the same stored value.
 */
using System;
using System.Reflection;
using MvvmCross.ViewModels;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public abstract class CommandParameterEditorViewModel : PropertyViewModel, IEditorViewModel
    {
        protected CommandParameterAttribute _parameterAttribute;

        protected readonly Action _onDone;

        protected readonly string _parentTitleKey;

        protected IPageSetEditor _editor;

        private string _parentTitle;

        private string _name;

        private string _description;

        /// <summary>
        /// The command becomes the property owner in the base class, which is why Command can cast
        /// _propertyOwner back to CommandHandler.
        /// </summary>
        protected CommandParameterEditorViewModel(IPageSetEditor editor, CommandParameterAttribute parameterAttribute, CommandHandler command,
            PropertyInfo propertyInfo, string parentTitleKey, Action onDone = null) : base(command, propertyInfo)
        {
            _parameterAttribute = parameterAttribute;
            _editor = editor;
            _parentTitleKey = parentTitleKey;
            _onDone = onDone;
        }

        public string ParentTitle
        {
            get => _parentTitle;
            private set
            {
                if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _parentTitle = value;
                RaisePropertyChanged();
            }
        }

        public string Name
        {
            get => _name;
            private set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged();
            }
        }

        public string Description
        {
            get => _description;
            private set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Read from the stored attribute on every access rather than cached.
        /// </summary>
        public CommandParameterEditorType EditorType => _parameterAttribute.EditorType;

        public CommandHandler Command => (CommandHandler)_propertyOwner;

        public virtual IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                {
                    return;
                }
                _editor = value;

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The constructor does not call Localize, so a caller or subclass must call it before
        /// Name, Description and ParentTitle hold text.
        /// </summary>
        public virtual void Localize()
        {
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            Name = Localizer.Instance.Localize(_parameterAttribute.NameKey, Strings.Culture);
            Description = Localizer.Instance.Localize(_parameterAttribute.DescriptionKey, Strings.Culture);
        }

        /// <summary>
        /// Returning null means there is no nested editor; overrides return the view model to show.
        /// </summary>
        public virtual IMvxViewModel FactorySubEditor()
        {
            return null;
        }
    }

    public class CommandParameterEditorViewModel<T> : CommandParameterEditorViewModel
    {
        public CommandParameterEditorViewModel(IPageSetEditor editor, CommandParameterAttribute parameterAttribute, CommandHandler command,
            PropertyInfo propertyInfo, string parentTitleKey, Action onDone) : base(editor, parameterAttribute, command, propertyInfo, parentTitleKey, onDone)
        {
        }

        /// <summary>
        /// Hides the base Value behind a typed cast. Reading it throws InvalidCastException if the
        /// stored value is not a T, and a null value with a value-type T throws as well.
        /// </summary>
        public new T Value
        {
            get => (T)base.Value;
            set => base.Value = value;
        }
    }
}
