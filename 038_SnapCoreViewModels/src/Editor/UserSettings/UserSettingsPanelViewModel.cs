/*
 * Shows one category list and, for the selected category, a sub-editor view model. The constructor
 * sets Editor first, which passes the editor to any current sub-editor and rebuilds the category
 * entries. It then selects the User category and runs Localize. Selecting a category moves the
 * IsSelected flag and raises an editing-context event. It then disposes the previous sub-editor
 * when that sub-editor implements IDisposable, and creates a new one for the chosen category.
 */
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.UserSettings.Access;

namespace Snap.Core.ViewModels.Editor.UserSettings
{
    /// <summary>
    /// ViewModel for the User Settings panel in the editor
    /// </summary>
    public class UserSettingsPanelViewModel : EditorPanelViewModelBase<UserSettingsCategory>, IEditorViewModel, ILocalizable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UserSettingsPanelViewModel(IPageSetEditor editor)
            : base(null, nameof(SelectedCategory))
        {
            // Setting Editor runs UpdateCategories. That has to happen before
            // SelectPrimaryCategory, which searches Categories.
            Editor = editor;
            SelectPrimaryCategory();
            Localize();
        }

        /// <summary>
        /// Replaced on every non-null category change. The previous instance is disposed first when
        /// it implements IDisposable.
        /// </summary>
        private IEditorViewModel _editorViewModel;

        /// <summary>
        /// Gets the editor ViewModel associated with the selected category
        /// </summary>
        public IEditorViewModel EditorViewModel
        {
            get => _editorViewModel;
            private set
            {
                if (Equals(_editorViewModel, value)) return;

                _editorViewModel = value;
                RaisePropertyChanged(nameof(EditorViewModel));
            }
        }

        /// <summary>
        /// Gets or sets the selected category
        /// </summary>
        public EnumItem<UserSettingsCategory> SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                if (Equals(SelectedCategory, value)) return;

                // Clearing the old item's flag before switching keeps at most one category marked
                // as selected.
                if (_selectedCategory != null)
                {
                    _selectedCategory.IsSelected = false;
                }

                _selectedCategory = value;

                if (_selectedCategory != null)
                {
                    _selectedCategory.IsSelected = true;
                    // Only a non-null selection rebuilds the sub-editor. Setting null clears the
                    // flag but leaves EditorViewModel as it was.
                    UpdateEditorViewModel(_selectedCategory);
                }

                RaisePropertyChanged(nameof(SelectedCategory));
            }
        }

        /// <inheritdoc />
        public void Localize()
        {
            // Raising a notification for Categories makes bindings re-read the category items
            // after a language change. The active sub-editor is asked to localize as well.
            RaisePropertyChanged(nameof(Categories));
            EditorViewModel?.TryLocalize();
        }

        private IPageSetEditor _editor;

        /// <summary>
        /// Gets or sets the editor instance
        /// </summary>
        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value)) return;

                _editor = value;
                RaisePropertyChanged(nameof(Editor));
                // An existing sub-editor receives the new editor rather than being rebuilt.
                EditorViewModel?.TrySetPageSetEditor(_editor);
                UpdateCategories();
            }
        }

        private void UpdateEditorViewModel(EnumItem<UserSettingsCategory> item)
        {
            var category = item.Value;
            // The context-change event is raised before the old sub-editor is disposed and the new
            // one is created.
            CoreIoc.Provider.Resolve<IEditingContextService>().RaiseEditingContextAboutToChange(new EditingContextUserSettingsCategoryChangedArgs(category));

            // A category without a case leaves this null, so EditorViewModel becomes null after
            // the old one is disposed.
            IEditorViewModel viewModel = null;
            switch (category)
            {
                case UserSettingsCategory.User:
                    viewModel = new UserSettingsViewModel(_editor);
                    break;

                case UserSettingsCategory.Preferences:
                    viewModel = new UserSettingsPreferencesViewModel(_editor);
                    break;

                case UserSettingsCategory.AccessMethod:
                    viewModel = new AccessMethodSettingsViewModel(_editor);
                    break;

                case UserSettingsCategory.DataTracking:
                    viewModel = new UserSettingsDataTrackingViewModel(_editor);
                    break;
            }

            (EditorViewModel as System.IDisposable)?.Dispose();
            EditorViewModel = viewModel;
        }

        private void UpdateCategories()
        {
            // With no editor or no page set, the category entries are not updated at all.
            if (_editor?.PageSet == null)
            {
                return;
            }

            // One counter is passed by reference through four calls made in a fixed order: User,
            // Preferences, AccessMethod, DataTracking.
            var index = 0;
            UpdateCategory(ref index, UserSettingsCategory.User, true, null);
            UpdateCategory(ref index, UserSettingsCategory.Preferences, true, null);
            UpdateCategory(ref index, UserSettingsCategory.AccessMethod, true, null);
            UpdateCategory(ref index, UserSettingsCategory.DataTracking, true, null);
        }

        private void SelectPrimaryCategory()
        {
            // First throws InvalidOperationException if no entry with the value User is present.
            SelectedCategory = Categories.First(i => i.Value == UserSettingsCategory.User);
        }
    }
}
