/*
 * Edits the current user's mouse-dwell access settings: how a selection is activated, the dwell
 * time and the switch input. Each setting property reads from the user's settings, falls back to a
 * default, and saves at once when written. Setting Editor swaps the user, raises change for every
 * dependent property, and hands the editor to any open sub-editor. It also rebuilds a binding
 * context over the new user's settings using the static BindingDescription. ShowSubEditor opens a
 * time editor or an enum picker, and both edit properties of this view model.
 */
using System;
using System.Linq.Expressions;
using MvvmCross.Converters;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;
using Briteza.Access.BasicAccess;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access
{
    public class MouseDwellSelectionTypeViewModel : SnapViewModelBase, IParentEditorViewModel, IDisposable
    {
        public IMvxValueConverter MouseDwellSwitchTypeConverter { get; } = new SwitchHotKeyValueConverter();

        /// <summary>
        /// Shared by all instances; the static constructor fills it once with pairs that link each
        /// view-model property to the UserSettings property its getter reads.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<MouseDwellSelectionTypeViewModel, EntityModel.UserSettings>
            BindingDescription = new SimpleOneWayBindingDescription<MouseDwellSelectionTypeViewModel,
                EntityModel.UserSettings>();

        /// <summary>
        /// Rebuilt on each Editor change and disposed on the next change or in Dispose; it is null
        /// while there is no current user.
        /// </summary>
        private SimpleOneWayBindingContext<MouseDwellSelectionTypeViewModel, EntityModel.UserSettings> _bindingContext;
        private IPageSetEditor _editor;
        private string _titleKey;

        static MouseDwellSelectionTypeViewModel()
        {
            BindingDescription.Add(vm => vm.SelectionType, m => m.MouseDwellSelectType);
            BindingDescription.Add(vm => vm.DwellTime, m => m.MouseDwellDwellTime);
            BindingDescription.Add(vm => vm.SwitchInput, m => m.MouseDwellSwitchInput);
        }

        public MouseDwellSelectionTypeViewModel(IPageSetEditor editor, string titleKey)
        {
            _titleKey = titleKey;
            Editor = editor;
            Localize();
        }

        /// <summary>
        /// Null when there is no editor, page set or user; the setting getters then fall back to
        /// UserSettings defaults.
        /// </summary>
        public IUser CurrentUser => Editor?.PageSet?.User;
        
        public string Title { get; private set { if (string.Equals(field, value, StringComparison.Ordinal)) return; field = value; RaisePropertyChanged(); } }

        public MouseDwellSelectType SelectionType
        {
            get => CurrentUser?.Settings?.MouseDwellSelectType ?? EntityModel.UserSettings.DefaultMouseDwellSelectType;
            set
            {
                if (SelectionType == value)
                {
                    return;
                }
                // With no current user, the write and the Save are skipped but the change is still
                // raised, and the getter keeps returning the default.
                CurrentUser?.Settings.MouseDwellSelectType = value;
                CurrentUser?.Settings.Save();
                RaisePropertyChanged();
            }
        }

        public int DwellTime
        {
            get => CurrentUser?.Settings?.MouseDwellDwellTime ?? EntityModel.UserSettings.DefaultDwellTime;
            set
            {
                if (DwellTime == value)
                {
                    return;
                }
                CurrentUser?.Settings.MouseDwellDwellTime = value;
                CurrentUser?.Settings.Save();
                // The label is derived from DwellTime, so it is refreshed along with it.
                RaisePropertyChanged(nameof(DwellTimeValueLabel));
                RaisePropertyChanged();
            }
        }

        public SwitchHotKey SwitchInput
        {
            // Falls back to the default switch 1 input when there are no settings.
            get => CurrentUser?.Settings?.MouseDwellSwitchInput ?? EntityModel.UserSettings.DefaultSwitch1Input;
            set
            {
                if (SwitchInput == value)
                {
                    return;
                }
                CurrentUser?.Settings.MouseDwellSwitchInput = value;
                CurrentUser?.Settings.Save();
                RaisePropertyChanged(nameof(SwitchInputValueLabel));
                RaisePropertyChanged();
            }
        }

        public string SwitchInputValueLabel =>
            MouseDwellSwitchTypeConverter.Convert(SwitchInput, typeof(string), null, null) as string;

        public string DwellTimeValueLabel => SnapUtils.GetTimeString(DwellTime);

        // Labels
        public string DwellLabel { get; private set { if (string.Equals(field, value, StringComparison.Ordinal)) return; field = value; RaisePropertyChanged(); } }

        public string SwitchLabel { get; private set { if (string.Equals(field, value, StringComparison.Ordinal)) return; field = value; RaisePropertyChanged(); } }

        public string DwellTimeLabel { get; private set { if (string.Equals(field, value, StringComparison.Ordinal)) return; field = value; RaisePropertyChanged(); } }

        public string SwitchInputLabel { get; private set { if (string.Equals(field, value, StringComparison.Ordinal)) return; field = value; RaisePropertyChanged(); } }

        public string ActivationOptionsLabel { get; private set { if (string.Equals(field, value, StringComparison.Ordinal)) return; field = value; RaisePropertyChanged(); } }

        public string AccessMethodLabel { get; private set { if (string.Equals(field, value, StringComparison.Ordinal)) return; field = value; RaisePropertyChanged(); } }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        public IMvxViewModel SubEditorViewModel
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged();
            }
        }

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
                // Every setting getter reads through CurrentUser, so all of them and their labels
                // are raised once the editor changes.
                RaisePropertyChanged(nameof(CurrentUser));
                RaisePropertyChanged(nameof(SelectionType));
                RaisePropertyChanged(nameof(DwellTime));
                RaisePropertyChanged(nameof(DwellTimeValueLabel));
                RaisePropertyChanged(nameof(SwitchInput));
                RaisePropertyChanged(nameof(SwitchInputValueLabel));
                RaisePropertyChanged();
                // An open sub-editor is moved to the new editor so it edits the same page set as
                // this view model.
                SubEditorViewModel?.TrySetPageSetEditor(value);
                // The old context is tied to the previous user's settings, so it is released
                // before a new one is built for the current user, if there is one.
                _bindingContext?.Dispose();
                _bindingContext = null;
                if (CurrentUser != null)
                {
                    _bindingContext =
                        new SimpleOneWayBindingContext<MouseDwellSelectionTypeViewModel, EntityModel.UserSettings>(this,
                            CurrentUser.Settings, BindingDescription);
                }
            }
        }

        public void Localize()
        {
            DwellLabel = Strings.GazeSelectionActivationMethod_Dwell;
            SwitchLabel = Strings.GazeSelectionActivationMethod_Switch;
            DwellTimeLabel = Strings.DwellTime;
            SwitchInputLabel = Strings.SwitchInput;
            ActivationOptionsLabel = Strings.ActivationOptionsTitle;
            AccessMethodLabel = Strings.AccessMethod;
            // Title stays unset when no key is given.
            if (!string.IsNullOrEmpty(_titleKey))
            {
                Title = Localizer.Instance.Localize(_titleKey, Strings.Culture);
            }

            // Tell child VM to localize too
            SubEditorViewModel?.TryLocalize();
        }

        /// <summary>
        /// Releases the binding context built by the Editor setter.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _bindingContext?.Dispose();
                _bindingContext = null;
            }
        }

        public void ShowSubEditor(MouseDwellSelectionSubEditorType subEditor)
        {
            switch (subEditor)
            {
                case MouseDwellSelectionSubEditorType.DwellTime:
                    // This view model is the target object and DwellTime is the property, so the
                    // time editor's value goes through the DwellTime setter and is saved;
                    // _titleKey becomes its parent title.
                    SubEditorViewModel = new GenericAccessTimeViewModel(Editor, this, "DwellTime", "DwellTimeTitle",
                        _titleKey, AccessMethodTimePresets.MouseDwellTime);
                    break;
                // The picker edits SwitchInput on this view model by name, with choices from
                // AccessMethodHelper. Any other sub-editor value leaves the current sub-editor in
                // place.
                case MouseDwellSelectionSubEditorType.SwitchInput:
                    SubEditorViewModel = new EnumPickerViewModel(this, nameof(SwitchInput), "SwitchInputTitle",
                        "AccessMethod",
                        AccessMethodHelper.GetMouseDwellSwitchHotKeys());
                    break;
            }
        }
    }
}
