/*
 * Backs the list inside a command category dialog. It holds the category's CommandPickerItem
 * entries, a checkmark image resolved from the resource service, and a title localized from the
 * category key, while the PropertyViewModel base ties its selected value to the named property on
 * the owner.
 */
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class CommandCategoryDialogTableViewModel : PropertyViewModel<CommandPickerItem>
    {
        private IEnumerable<CommandPickerItem> _commandPickerItems;
        private string _title;
        private string _categoryNameKey;

        /// <summary>
        /// propertyName names the owner's property that receives the selection; Localize runs last
        /// because it reads _categoryNameKey.
        /// </summary>
        public CommandCategoryDialogTableViewModel(object ownerInstance, string propertyName, string categoryNameKey,
            List<CommandPickerItem> commandPickerItems) : base(ownerInstance, propertyName)
        {
            _categoryNameKey = categoryNameKey;
            CommandPickerItems = commandPickerItems;
            CheckmarkImage = CoreIoc.Provider.Resolve<IResourceService>().GetImage("checkmark_teal.emf");
            Localize();
        }

        public string Title
        {
            get => _title;

            private set
            {
                if (string.Equals(_title, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged();
            }
        }

        public IEnumerable<CommandPickerItem> CommandPickerItems
        {
            get => _commandPickerItems;

            private set
            {
                // Equality here is by reference, so only a different collection instance raises a
                // change.
                if (Equals(_commandPickerItems, value))
                {
                    return;
                }

                _commandPickerItems = value;
                RaisePropertyChanged();
            }
        }

        public IBritezaImage CheckmarkImage { get; }

        private void Localize()
        {
            Title = Localizer.Instance.Localize(_categoryNameKey, Strings.Culture);
        }
    }
}
