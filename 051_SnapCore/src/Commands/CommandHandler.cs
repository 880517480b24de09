/*
 * Base for command handlers. It reads a handler's name, description, category and parameter
 * attributes from the concrete type by reflection and caches them. It also tracks the command
 * sequence and page set the handler works on. DeepCopy creates a new instance of the concrete
 * type, shares the parent sequence and lets the subclass copy its parameters through
 * DeepCopyParameters. Virtual members supply defaults for saving, validity and the sound and
 * screen checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Newtonsoft.Json;
using Snap.Core.EntityModel;
using System.Runtime.CompilerServices;

namespace Snap.Core.Commands
{
    // Abstract, non-generic base type for command handlers. The command's name, description,
    // category and parameters are read from the attributes placed on the concrete handler type.

    public abstract class CommandHandler : IEquatable<CommandHandler>, IVisitModeAction, INotifyPropertyChanged
    {
        private CommandAttribute _commandAttribute;

        private List<CommandParameterAttribute> _commandParameterAttrs;

        private IPageSet _pageSet;
        private CommandSequence _parentCommandSequence;

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract bool Equals(CommandHandler other);

        public CommandHandler DeepCopy()
        {
            // Activator needs a public parameterless constructor on the concrete type. The new
            // handler shares the same parent sequence object, and its explicit PageSet is not
            // copied, so it resolves one through that sequence.
            if (!(Activator.CreateInstance(GetType()) is CommandHandler deepCopy))
            {
                return null;
            }

            deepCopy.ParentCommandSequence = ParentCommandSequence;

            DeepCopyParameters(deepCopy);

            return deepCopy;
        }

        /// <summary>
        /// The default save does nothing and reports success.
        /// </summary>
        public virtual bool Save()
        {
            return true;
        }

        public virtual void OnAboutToBeDeleted()
        {
        }

        [JsonIgnore]
        public abstract bool ExtendsVisitMode { get; }

        [JsonIgnore]
        public abstract bool ParticipatesInVisitMode { get; }

        public abstract void DeepCopyParameters(CommandHandler dstCommandHandler);

        public virtual bool IsValid(IPageSet pageSet)
        {
            return true;
        }

        public virtual bool WillProduceSound(Button button = null)
        {
            return false;
        }

        public virtual bool WillChangeScreen(Button button)
        {
            return false;
        }

        [JsonIgnore]
        public CommandSequence ParentCommandSequence
        {
            get => _parentCommandSequence;
            set
            {
                // Compared by reference, so only a different sequence calls
                // OnCommandSequenceChanged, and no PropertyChanged is raised.
                if (ReferenceEquals(_parentCommandSequence, value))
                {
                    return;
                }

                _parentCommandSequence = value;

                OnCommandSequenceChanged();
            }
        }

        [JsonIgnore]
        public IPageSet PageSet
        {
            get
            {
                // An explicitly set page set wins. Otherwise it is found through the sequence's
                // button and page, and it is null if any link is missing.
                if (_pageSet != null)
                {
                    return _pageSet;
                }

                return ParentCommandSequence?.Button?.Page?.PageSet;
            }
            set

            {
                if (Equals(_pageSet, value))
                {
                    return;
                }

                _pageSet = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PageSet)));
            }
        }

        [JsonIgnore]
        public string NameKey
        {
            get
            {
                if (LazyLoadCommandAttribute())
                {
                    return _commandAttribute.NameKey;
                }

                return null;
            }
        }

        [JsonIgnore]
        public string DescriptionKey
        {
            get
            {
                if (LazyLoadCommandAttribute())
                {
                    return _commandAttribute.DescriptionKey;
                }

                return null;
            }
        }

        [JsonIgnore]
        public CommandCategoryType Category
        {
            get
            {
                if (LazyLoadCommandAttribute())
                {
                    return _commandAttribute.Category;
                }

                return CommandCategoryType.None;
            }
        }

        [JsonIgnore]
        public int ParameterCount
        {
            get
            {
                if (LazyLoadCommandParameterAttributes())
                {
                    return _commandParameterAttrs.Count;
                }

                return 0;
            }
        }

        [JsonIgnore]
        public IEnumerable<CommandParameterAttribute> ParameterAttributes =>
            LazyLoadCommandParameterAttributes() ? _commandParameterAttrs : null;

        private bool LazyLoadCommandAttribute()
        {
            if (_commandAttribute != null)
            {
                return true;
            }

            // Only the attribute on the concrete type is read, not on base types, so a subclass
            // without its own CommandAttribute gets null keys and category None. A missing
            // attribute is not cached, so the lookup repeats on each call.
            _commandAttribute =
                GetType().GetTypeInfo().GetCustomAttribute(typeof(CommandAttribute), false) as CommandAttribute;

            return _commandAttribute != null;
        }

        private bool LazyLoadCommandParameterAttributes()
        {
            if (_commandParameterAttrs != null)
            {
                return true;
            }

            // DeclaredProperties covers only properties declared on the concrete type. The list is
            // created on the first match, so a handler with no parameters keeps it null:
            // ParameterCount is 0, ParameterAttributes is null, and the scan repeats on each
            // access.
            foreach (var property in GetType().GetTypeInfo().DeclaredProperties)
            {
                if (property.GetCustomAttribute(typeof(CommandParameterAttribute), false) is CommandParameterAttribute
                    commandParameterAttribute)
                {
                    if (_commandParameterAttrs == null)
                    {
                        _commandParameterAttrs = new List<CommandParameterAttribute>();
                    }

                    _commandParameterAttrs.Add(commandParameterAttribute);
                }
            }

            return _commandParameterAttrs != null;
        }

        protected virtual void OnCommandSequenceChanged()
        {
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
