/*
 * Runs the system settings panel. It keeps the list of settings categories in step with the
 * current editor, the power-user setting, the secondary display and store availability, and builds
 * a fresh page view model for whichever category is selected. Selecting a category flags it,
 * announces the coming editing-context change, disposes the previous page if it is disposable and
 * publishes the new one as EditorViewModel. Power-user and secondary-display changes arrive
 * through weak subscriptions that are taken in the constructor and released in Dispose, and each
 * change rebuilds the category list. Preferences is the starting category.
 */
using System;
using System.ComponentModel;
using System.Linq;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Editor.SystemSettings
{
    public class SystemSettingsPanelViewModel : EditorPanelViewModelBase<SystemSettingsCategory>, IEditorViewModel
    {
        /// <summary>
        /// Read only by ShouldShowStoreCategory, to decide whether the Store category appears.
        /// </summary>
        private readonly SnapAppStore _appStore = CoreIoc.Provider.Resolve<SnapAppStore>();

        private IPageSetEditor _editor;
        private IEditorViewModel _editorViewModel;
        private IDisposable _powerUserChangedEventSubscription;
        private IDisposable _secondaryDisplayChangedEventSubscription;

        /// <summary>
        /// Both services are resolved from the container on every access rather than cached.
        /// </summary>
        private IGlobalSettings GlobalSettings => CoreIoc.Provider.Resolve<IGlobalSettings>();
        private ISecondaryDisplayController SecondaryDisplayController => CoreIoc.Provider.Resolve<ISecondaryDisplayController>();

        /// <summary>
        /// Editor is assigned before SelectPrimaryCategory, because the Editor setter runs
        /// UpdateCategories, which fills the category list that SelectPrimaryCategory searches for
        /// Preferences.
        /// </summary>
        public SystemSettingsPanelViewModel(IPageSetEditor editor)
            : base(null, nameof(SelectedCategory))
        {
            _powerUserChangedEventSubscription = GlobalSettings.PowerUser.SafeWeakSubscribe<bool>(nameof(GlobalSettings.PowerUser.IsEnabled), OnPowerUserChanged);
            _secondaryDisplayChangedEventSubscription = SecondaryDisplayController.SafeWeakSubscribe<bool>(nameof(ISecondaryDisplayController.HasSecondaryDisplay), OnSecondaryDisplayChanged);

            Editor = editor;

            // Initially select the preferences category.
            SelectPrimaryCategory();

            Localize();
        }

        /// <summary>
        /// The view model corresponding to the currently selected settings category.
        /// </summary>
        public IEditorViewModel EditorViewModel
        {
            get => _editorViewModel;
            private set
            {
                if (Equals(_editorViewModel, value))
                {
                    return;
                }

                _editorViewModel = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The currently selected settings category.
        /// </summary>
        public EnumItem<SystemSettingsCategory> SelectedCategory
        {
            // The old item is unflagged before the new one is flagged. A page view model is built
            // only for a non-null item, so setting null clears the flags but leaves the current
            // EditorViewModel in place.
            get => _selectedCategory;
            set
            {
                if (Equals(SelectedCategory, value))
                {
                    return;
                }

                if (_selectedCategory != null)
                {
                    _selectedCategory.IsSelected = false;
                }

                _selectedCategory = value;

                if (_selectedCategory != null)
                {
                    _selectedCategory.IsSelected = true;
                    UpdateEditorViewModel(_selectedCategory);
                }

                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the Store category should be shown.
        /// </summary>
        private bool ShouldShowStoreCategory
        {
            // iOS device and enterprise builds never show the store, whatever the app store
            // reports.
            get
            {
                if (SnapProductHelper.IsIosDeviceApp || SnapProductHelper.IsIosEnterpriseApp)
                {
                    return false;
                }

                return _appStore.CanShowStore;
            }
        }

        /// <summary>
        /// Localizes every category item, then the page currently shown, if there is one.
        /// </summary>
        public void Localize()
        {
            foreach (var category in Categories)
            {
                category.TryLocalize();
            }

            var editorVm = EditorViewModel;
            if (editorVm == null)
            {
                return;
            }

            editorVm.TryLocalize();
        }

        /// <summary>
        /// Hands the new editor to the current page and rebuilds the categories. The rebuild
        /// returns early while the editor or its page set is null.
        /// </summary>
        public IPageSetEditor Editor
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
                EditorViewModel?.TrySetPageSetEditor(_editor);
                UpdateCategories();
            }
        }

        /// <summary>
        /// Releases both weak subscriptions, so changes to the power-user setting or the secondary
        /// display no longer rebuild the categories, then lets the base class finish.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _powerUserChangedEventSubscription?.Dispose();
                _powerUserChangedEventSubscription = null;
                _secondaryDisplayChangedEventSubscription?.Dispose();
                _secondaryDisplayChangedEventSubscription = null;
            }

            base.Dispose(disposing);
        }

        private void OnPowerUserChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateCategories();
        }

        private void OnSecondaryDisplayChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateCategories();
        }

        /// <summary>
        /// Announces the change to the editing context service before building the page. A category
        /// with no matching case leaves editorVm null, so no page is shown. The old page is
        /// disposed before the new one is published; for example, leaving HelpAndTutorials cancels
        /// its pending video load.
        /// </summary>
        private void UpdateEditorViewModel(EnumItem<SystemSettingsCategory> item)
        {
            // The item must not be null; SelectedCategory calls this only for a non-null item.
            var category = item.Value;
            var editingContextService = CoreIoc.Provider.Resolve<IEditingContextService>();
            editingContextService.RaiseEditingContextAboutToChange(
                new EditingContextSystemSettingsCategoryChangedArgs(category));

            IEditorViewModel editorVm = null;

            switch (category)
            {
                case SystemSettingsCategory.Store:
                    editorVm = new SystemSettingsStoreViewModel(_editor);
                    break;
                case SystemSettingsCategory.HelpAndTutorials:
                    editorVm = new SystemSettingsHelpAndTutorialsViewModel(_editor);
                    break;
                case SystemSettingsCategory.Preferences:
                    editorVm = new SystemSettingsPreferencesViewModel(_editor);
                    break;
                case SystemSettingsCategory.SymbolSets:
                    editorVm = new SystemSettingsSymbolSetsViewModel(_editor);
                    break;
                case SystemSettingsCategory.About:
                    editorVm = new SystemSettingsAboutViewModel(_editor);
                    break;
                case SystemSettingsCategory.PowerUser:
                    editorVm = new SystemSettingsPowerUserViewModel(_editor);
                    break;
                case SystemSettingsCategory.Device:
                    editorVm = new SystemSettingsSecondaryDisplayViewModel(_editor);
                    break;
            }

            (EditorViewModel as IDisposable)?.Dispose();
            EditorViewModel = editorVm;
        }

        /// <summary>
        /// Walks the categories in display order, and index advances through the calls. The boolean
        /// says whether a category is shown, and SelectPrimaryCategory is passed along for the
        /// three categories that can be turned off: Device, Store and PowerUser.
        /// </summary>
        private void UpdateCategories()
        {
            if (_editor?.PageSet == null)
            {
                return;
            }

            var index = 0;
            UpdateCategory(ref index, SystemSettingsCategory.Preferences, true, null);
            UpdateCategory(ref index, SystemSettingsCategory.Device, SecondaryDisplayController.HasSecondaryDisplay, SelectPrimaryCategory);
            UpdateCategory(ref index, SystemSettingsCategory.Store, ShouldShowStoreCategory, SelectPrimaryCategory);
            UpdateCategory(ref index, SystemSettingsCategory.SymbolSets, true, null);
            UpdateCategory(ref index, SystemSettingsCategory.HelpAndTutorials, true, null);
            UpdateCategory(ref index, SystemSettingsCategory.About, true, null);
            UpdateCategory(ref index, SystemSettingsCategory.PowerUser, GlobalSettings.PowerUser.IsEnabled, SelectPrimaryCategory);
        }

        /// <summary>
        /// First throws if Categories holds no Preferences item, so this relies on UpdateCategories
        /// having run with a page set present.
        /// </summary>
        private void SelectPrimaryCategory()
        {
            SelectedCategory = Categories.First(i => i.Value == SystemSettingsCategory.Preferences);
        }        
    }
}
