/*
 * Groups CommandPickerItem entries under one category. As an ObservableCollection it raises change
 * events for the picker, and as an IGrouping its key is the untranslated NameKey. Localize
 * translates the category name, derives a lowercase, accent-free copy, and rebuilds the items in
 * sorted order. InfoCommand asks the callback to show this category's descriptions.
 */
using System.Collections.ObjectModel;
using System.Linq;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class CommandPickerCategory : ObservableCollection<CommandPickerItem>, IGrouping<string, CommandPickerItem>, ILocalizable, System.IEquatable<CommandPickerCategory>
    {
        private readonly ICommandPickerCallback _callback;

        private string _name;

        private string _nameLowered;

        public CommandPickerCategory(string nameKey, ICommandPickerCallback callback)
        {
            NameKey = nameKey;
            _callback = callback;

            InfoCommand = new MvxCommand(() =>
            {
                _callback.ShowDescriptions(this);
            });
        }

        public IMvxCommand InfoCommand { get; }

        public IBritezaImage InfoImage => _callback.InfoImage;

        public string Name
        {
            get => _name;
            private set
            {
                if (string.Equals(_name, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(Name)));
            }
        }

        public string NameKey { get; }

        public string NameLowered
        {
            get => _nameLowered;
            private set
            {
                if (string.Equals(_nameLowered, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _nameLowered = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(NameLowered)));
            }
        }

        /// <summary>
        /// Categories count as equal when their keys match; a null argument throws.
        /// </summary>
        public bool Equals(CommandPickerCategory other)
        {
            return NameKey.Equals(other.NameKey);
        }

        public string Key => NameKey;

        public void Localize()
        {
            Name = Localizer.Instance.Localize(NameKey, Strings.Culture);
            // Lowercased and stripped of accents through CommandPickerViewModel.RemoveAccents,
            // giving a form that search text can be matched against.
            NameLowered = CommandPickerViewModel.RemoveAccents(Name.ToLower());

            // Localize the current items and repopulate in appropriate order
            var items = new System.Collections.Generic.HashSet<CommandPickerItem>(this);

            // Empties the collection from the end; the HashSet snapshot above keeps the items and
            // drops any entry equal to one already kept.
            for (var i = Count - 1; i >= 0; i--)
            {
                RemoveAt(i);
            }

            // Each item is localized before insertion so that AddInOrder compares it using its
            // refreshed state.
            foreach (var item in items)
            {
                item.Localize();
                AddInOrder(item);
            }
        }

        /// <summary>
        /// Inserts before the first element that compares equal or greater, which keeps the list
        /// sorted if it already is. For example, inserting B into [A, C] puts it at index 1, and an
        /// item equal to an existing one goes ahead of it.
        /// </summary>
        public void AddInOrder(CommandPickerItem item)
        {
            for (var i = 0; i < Count; i++)
            {
                if (this[i].CompareTo(item) >= 0)
                {
                    Insert(i, item);
                    return;
                }
            }

            Add(item);
        }

        /// <summary>
        /// Order-sensitive: returns true only when the counts match and the items at each position
        /// are equal.
        /// </summary>
        public bool HasSameItems(CommandPickerCategory category)
        {
            if (Count != category.Count)
            {
                return false;
            }

            for (var i = 0; i < Count; i++)
            {
                if (!this.ElementAt(i).Equals(category.ElementAt(i)))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
