/*
 * Represents one selectable command in the command picker and keeps its localized name and
 * description together with lower-cased, accent-stripped copies that the search code matches
 * against. One command can appear as up to three linked objects: the item in its own category, a
 * copy in the favorites category, and a copy in the search results. ItemInCategoryList and
 * ItemInFavorite tie these objects together. The favorite star does not change IsFavorite itself;
 * it asks the callback to do the toggle, and the callback keeps the linked objects in step.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.Commands;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class CommandPickerItem : MvxNotifyPropertyChanged, ILocalizable, IComparable<CommandPickerItem>, IEquatable<CommandPickerItem>
    {
        /// <summary>
        /// Set only on copies: a favorite or search-result copy points back to the item in its own
        /// category. A category item keeps this null, and FavoriteDidToggle uses that null to tell
        /// the two kinds apart.
        /// </summary>
        public CommandPickerItem ItemInCategoryList;
        /// <summary>
        /// On a category item (or a search copy), this is its copy in the favorites category. It is
        /// null when the command is not a favorite, and also on the favorite copy itself.
        /// </summary>
        public CommandPickerItem ItemInFavorite;

        private ICommandPickerCallback _callback;

        #region Private Member Vars

        private Core.Commands.Command _command;
        private string _description;
        private string _descriptionLowered;
        private bool _isFavorite;
        private bool _isSelected;
        private string _name;
        private string _nameLowered;

        #endregion

        #region Constructors

        /// <summary>
        /// This constructor does not call Localize, so Name, NameLowered and the descriptions stay
        /// null until Localize runs.
        /// </summary>
        public CommandPickerItem(Core.Commands.Command command, string categoryNameKey, ICommandPickerCallback callback)
        {
            Command = command;
            CategoryNameKey = categoryNameKey;
            _callback = callback;
            FavoriteCommand = new MvxCommand(OnFavoriteCommand);
        }

        /// <summary>
        /// Builds a linked copy and localizes it right away, so the copy can be searched and sorted
        /// as soon as it exists.
        /// </summary>
        public CommandPickerItem(Core.Commands.Command command, string categoryNameKey, ICommandPickerCallback callback, bool isFavorite, CommandPickerItem itemInCategoryList, CommandPickerItem itemInFavorite)
            : this(command, categoryNameKey, callback)
        {
            IsFavorite = isFavorite;
            ItemInCategoryList = itemInCategoryList;
            ItemInFavorite = itemInFavorite;
            Localize();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Note, this is named different from "CategoryName" since this is a key meaning "category name"
        /// </summary>
        public string CategoryNameKey { get; }

        public Core.Commands.Command Command
        {
            get => _command;

            private set
            {
                if (Equals(_command, value))
                {
                    return;
                }

                _command = value;
                // NameKey and DescriptionKey are read through Command, so a new command changes
                // them as well and they need their own notifications.
                RaisePropertyChanged(nameof(DescriptionKey));
                RaisePropertyChanged(nameof(NameKey));
                RaisePropertyChanged(nameof(Command));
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
                RaisePropertyChanged(nameof(Description));
            }
        }

        public string DescriptionKey => Command.DescriptionKey;

        /// <summary>
        /// Lower-cased and accent-stripped description, set only by Localize. The search code tests
        /// it with Contains.
        /// </summary>
        public string DescriptionLowered
        {
            get => _descriptionLowered;

            private set
            {
                if (string.Equals(_descriptionLowered, value, StringComparison.Ordinal))
                {
                    return;
                }

                _descriptionLowered = value;
                RaisePropertyChanged(nameof(DescriptionLowered));
            }
        }

        public IMvxCommand FavoriteCommand { get; }

        /// <summary>
        /// The image depends on IsFavorite, which is why the IsFavorite setter also raises a change
        /// for this property. The images themselves belong to the callback.
        /// </summary>
        public IBritezaImage FavoriteImage
        {
            get
            {
                return IsFavorite ? _callback.FavoriteOnImage : _callback.FavoriteOffImage;
            }
        }

        public bool IsFavorite
        {
            get => _isFavorite;

            set
            {
                if (_isFavorite == value) return;

                _isFavorite = value;
                RaisePropertyChanged(nameof(FavoriteImage));
                RaisePropertyChanged(nameof(IsFavorite));
            }
        }

        public bool IsSelected
        {
            get => _isSelected;

            set
            {
                if (_isSelected == value) return;

                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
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
                RaisePropertyChanged(nameof(Name));
            }
        }

        public string NameKey => Command.NameKey;

        /// <summary>
        /// Lower-cased and accent-stripped name. For example, a Name of "Café" gives "cafe". The
        /// search code compares this against a term that went through the same steps.
        /// </summary>
        public string NameLowered
        {
            get => _nameLowered;

            private set
            {
                if (string.Equals(_nameLowered, value, StringComparison.Ordinal))
                {
                    return;
                }

                _nameLowered = value;
                RaisePropertyChanged(nameof(NameLowered));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Implement comparison for use in <see cref="CommandPickerCategory"/>
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <remarks>Since we plan to show this sorted by order, we can ignore comparing all properties
        /// and just do Name comparison. See also Equals().</remarks>
        public int CompareTo(CommandPickerItem other)
        {
            // Smaller objects return -1
            // Larger objects return 1
            // Equal objects return 0
            if (Name == null) return 0;
                
            // Items are ordered by Name only. When this item's Name is still null, it counts as
            // equal to any other item.
            return Name.CompareTo(other.Name);
        }

        public bool Equals(CommandPickerItem other)
        {
            // Two items are equal only if both Name and category key match. So an item and its
            // favorite or search copy are never equal, even though they wrap the same command.
            return Name.Equals(other.Name) && CategoryNameKey.Equals(other.CategoryNameKey);
        }

        public void Localize()
        {
            // Name must be set first, because the lowered forms are built from it.
            Name = Localizer.Instance.Localize(NameKey, Strings.Culture);
            NameLowered = CommandPickerViewModel.RemoveAccents(Name.ToLower());
            Description = Localizer.Instance.Localize(DescriptionKey, Strings.Culture);
            DescriptionLowered = CommandPickerViewModel.RemoveAccents(Description.ToLower());
        }

        public CommandPickerItem DuplicateAsFavorite()
        {
            // Creates a copy in the favorites category that points back to this item, then marks
            // this item as a favorite and links it to the copy. The caller must still put the copy
            // into a category collection.
            CommandPickerItem favoritedItem = new CommandPickerItem(Command, "FavoritesCmdCategoryNameKey", _callback, true, this, null);

            IsFavorite = true;
            ItemInFavorite = favoritedItem;

            return favoritedItem;
        }

        private void OnFavoriteCommand() {
            // The callback decides the new state and updates every linked object, so the item does
            // not flip its own flag here.
            _callback.FavoriteDidToggle(this);
        }

        #endregion
    }
}
