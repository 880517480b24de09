/*
 * Drives the button-editing side panel. It watches the page-set editor's selection, decides which
 * setting categories apply, and swaps in a child editor view model for the chosen category.
 * Assigning Editor drops any earlier weak selection subscription, subscribes to the new editor's
 * selection and runs OnSelectionChanged once at once, so state matches the current selection. Each
 * selection change recomputes the selection flags, refreshes the category list and picks a primary
 * category. The SelectedCategory setter then disposes the old child and builds a new one over the
 * shared ButtonSelections.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.WeakSubscription;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Editor.PageSet;

namespace Snap.Core.ViewModels.Editor.Button
{
    public class ButtonEditorPanelViewModel : EditorPanelViewModelBase<ButtonEditorCategory>, IEditorViewModel
    {
        /// <summary>
        /// Static, so every instance shares one settings object, resolved on first read of
        /// GlobalSettings.
        /// </summary>
        private static IGlobalSettings _globalSettings;
        
        private IPageSetEditor _editor;
    
        /// <summary>
        ///   Used for weak event subscription
        /// </summary>
        private MvxNotifyCollectionChangedEventSubscription _selectionChangedEventSubscription;
    
        private string _noSelectionLabel;
        private string _messageWindowSelectedLabel;
        private string _pageSetStyleLinkLabel;
        private IEditorViewModel _editorViewModel;
        /// <summary>
        /// The same instance is handed to every child editor view model the SelectedCategory setter
        /// builds, so all categories work on one selection object.
        /// </summary>
        public readonly ButtonSelections ButtonSelections;

        private bool _hasSelection;
        private bool _hasSingleMessageWindowSelection;

        /// <summary>
        /// ButtonSelections is assigned before Editor because the Editor setter runs
        /// OnSelectionChanged. That can reach the SelectedCategory setter, which constructs a child
        /// from ButtonSelections, so it must already be set.
        /// </summary>
        public ButtonEditorPanelViewModel(IPageSetEditor editor, ButtonSelections buttonSelections)
            : base(null, nameof(SelectedCategory))
        {
            ButtonSelections = buttonSelections;
            OpenPageSetStyleCommand = new MvxCommand(OpenPageSetStyle);

            Editor = editor;

            Localize();
        }
        
        /// <summary>
        /// ??= caches the resolved service in the static field, so later reads skip the container.
        /// </summary>
        private static IGlobalSettings GlobalSettings => _globalSettings ??= CoreIoc.Provider.Resolve<IGlobalSettings>();

        private bool PowerUser
        {
            get
            {
                // Gives false when the editor, its page set or the user is null; otherwise the
                // global power-user switch decides.
                return _editor?.PageSet?.User != null && GlobalSettings.PowerUser.IsEnabled;
            }
        }

        public string NoSelectionLabel
        {
            get { return _noSelectionLabel; }
            private set
            {
                // Skips the change notification when the text is unchanged, including null to
                // null.
                if (string.Equals(_noSelectionLabel, value))
                {
                    return;
                }

                _noSelectionLabel = value;
                RaisePropertyChanged(() => NoSelectionLabel);
            }
        }

        public string MessageWindowSelectedLabel
        {
            get => _messageWindowSelectedLabel;
            private set
            {
                if (string.Equals(_messageWindowSelectedLabel, value))
                {
                    return;
                }

                _messageWindowSelectedLabel = value;
                RaisePropertyChanged(() => MessageWindowSelectedLabel);
            }
        }

        public string PageSetStyleLinkLabel
        {
            get => _pageSetStyleLinkLabel;
            private set
            {
                if (string.Equals(_pageSetStyleLinkLabel, value))
                {
                    return;
                }

                _pageSetStyleLinkLabel = value;
                RaisePropertyChanged(() => PageSetStyleLinkLabel);
            }
        }

        public IEditorViewModel EditorViewModel
        {
            get { return _editorViewModel; }
            private set
            {
                if (Equals(_editorViewModel, value))
                {
                    return;
                }

                _editorViewModel = value;
                RaisePropertyChanged(() => EditorViewModel);
            }
        }

        public EnumItem<ButtonEditorCategory> SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                // Reassigning an item that compares equal returns early, so the current child view
                // model is not rebuilt.
                if (Equals(SelectedCategory, value))
                {
                    return;
                }

                // The flag is cleared on the old item before it is set on the new one, so among
                // items assigned here only the current one stays marked.
                if (_selectedCategory != null)
                {
                    _selectedCategory.IsSelected = false;
                }

                _selectedCategory = value;

                if (_selectedCategory != null)
                {
                    _selectedCategory.IsSelected = true;
                }

                // A null item maps to None, which leads to no child view model.
                var editingSelectedCategory = _selectedCategory?.Value ?? ButtonEditorCategory.None;
                IEditorViewModel editorViewModel = null;

                // The context-change event is raised before the old child is disposed and the new
                // one is built.
                CoreIoc.Provider.Resolve<IEditingContextService>().RaiseEditingContextAboutToChange(
                    new EditingContextButtonSettingsCategoryChangedArgs(editingSelectedCategory));
                // Disposed before the new one registers on the shared ButtonSelections.
                (EditorViewModel as IDisposable)?.Dispose();

                // None and any unlisted value leave editorViewModel null, so EditorViewModel
                // becomes null and no category editor is shown.
                switch (editingSelectedCategory)
                {
                    case ButtonEditorCategory.Content:
                        editorViewModel = new ButtonEditorContentViewModel(Editor, ButtonSelections);
                        break;

                    case ButtonEditorCategory.Appearance:
                        editorViewModel = new ButtonEditorAppearanceViewModel(Editor, ButtonSelections);
                        break;

                    case ButtonEditorCategory.Link:
                        editorViewModel = new ButtonEditorLinkViewModel(Editor, ButtonSelections);
                        break;

                    case ButtonEditorCategory.AccessSettings:
                        editorViewModel = new ButtonEditorAccessSettingsViewModel(Editor, ButtonSelections);
                        break;

                    case ButtonEditorCategory.Preferences:
                        editorViewModel = new ButtonEditorPreferencesViewModel(Editor, ButtonSelections);
                        break;

                    case ButtonEditorCategory.PowerUser:
                        editorViewModel = new ButtonEditorPowerUserViewModel(Editor, ButtonSelections);
                        break;

                    case ButtonEditorCategory.None:
                        break;

                    default:
                        // Nothing to do
                        break;
                }

                // The new child is published only after it is fully constructed, so bindings see
                // it in one notification.
                EditorViewModel = editorViewModel;

                RaisePropertyChanged(() => SelectedCategory);
            }
        }

        public bool HasSelection
        {
            get { return _hasSelection; }
            private set
            {
                if (_hasSelection == value)
                {
                    return;
                }

                _hasSelection = value;
                RaisePropertyChanged(() => HasSelection);
            }
        }

        public bool HasSingleMessageWindowSelection
        {
            get => _hasSingleMessageWindowSelection;
            private set
            {
                if (_hasSingleMessageWindowSelection == value)
                {
                    return;
                }

                _hasSingleMessageWindowSelection = value;
                RaisePropertyChanged(() => HasSingleMessageWindowSelection);
            }
        }

        public IMvxCommand OpenPageSetStyleCommand { get; }

        /// <summary>
        /// True when any selected item is an element placement on a MessageBar page. It is
        /// recomputed on every read, not cached.
        /// </summary>
        private bool IsEditingMessageBar => Editor != null && Editor.Selection != null && Editor.Selection.Any(selectable =>
            selectable is ElementPlacement ep && ep.PageLayout.Page.PageType == PageType.MessageBar);
        
        /// <summary>
        /// Categories is raised by name so bound category labels are re-read; the live child is
        /// refreshed through TryLocalize.
        /// </summary>
        public void Localize()
        {
            NoSelectionLabel = Strings.NoButtonSelectedDescription;
            MessageWindowSelectedLabel = Strings.MessageWindowEditPropertiesInstructions;
            PageSetStyleLinkLabel = Strings.PageSetStyleLink;
            RaisePropertyChanged("Categories");
            EditorViewModel?.TryLocalize();
        }

        public IPageSetEditor Editor
        {
            get { return _editor; }
            set
            {
                if (Equals(_editor, value))
                {
                    return;
                }

                // The old subscription is released first, so selection changes on the previous
                // editor stop reaching OnSelectionChanged.
                _selectionChangedEventSubscription?.Dispose();
                _selectionChangedEventSubscription = null;

                _editor = value;

                // PowerUser and IsEditingMessageBar are both derived from the editor, so they are
                // re-announced on every editor change.
                RaisePropertyChanged(() => PowerUser);
                RaisePropertyChanged(() => IsEditingMessageBar);

                RaisePropertyChanged(() => Editor);

                // An existing child is pointed at the new editor rather than rebuilt.
                EditorViewModel?.TrySetPageSetEditor(_editor);

                UpdateCategories();

                // Listen to changes in the selection of the editor so we can show/hide the category settings
                _selectionChangedEventSubscription = _editor?.Selection.WeakSubscribe(OnSelectionChanged);
                // The handler ignores its arguments, so nulls are passed. With a null editor both
                // flags become false and the category falls to None.
                OnSelectionChanged(null, null);
            }
        }

        /// <summary>
        /// Under managed disposal only the weak selection subscription is released here, before the
        /// base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _selectionChangedEventSubscription?.Dispose();
            }

            base.Dispose(disposing);
        }

        private void OnSelectionChanged(object sender, NotifyCollectionChangedEventArgs propertyChangedEventArgs)
        {
            // For a selection of one button plus one message window, HasSelection is true while
            // the next flag is false because the count is 2.
            HasSelection = _editor != null && _editor.Selection.Any(selectable => selectable is ElementPlacement ep && ep.Element.ElementType == ElementType.Button);
            HasSingleMessageWindowSelection = _editor != null && _editor.Selection.Count == 1 && _editor.Selection[0] is ElementPlacement ep && ep.Element.ElementType == ElementType.MessageWindow;

            // Categories are refreshed before a primary one is chosen. Content is requested only
            // when the message bar is not being edited, the same condition under which
            // UpdateCategories marks it visible. Appearance is marked visible unconditionally.
            UpdateCategories();
            SelectPrimaryCategory();

            if (IsEditingMessageBar)
            {
                // Raised with null arguments after the category choice, only while a message-bar
                // page element is selected.
                CoreIoc.Provider.Resolve<IEditingContextService>().RaiseEditingContextAboutToChange(null);
            }
        }

        /// <summary>
        /// Switches the main editor panel to page-set mode. If the resulting child is the page-set
        /// settings panel, its Style category is selected; otherwise it returns quietly.
        /// </summary>
        private void OpenPageSetStyle()
        {
            var editorPanelViewModel = CoreIoc.Provider.Resolve<SnapViewModel>().EditorPanelViewModel;
            editorPanelViewModel.EditorPanelMode = EditorPanelMode.PageSet;
            if (!(editorPanelViewModel.EditorViewModel is PageSetSettingsPanelViewModel pageSetEditorPanelViewModel))
            {
                return;
            }

            // Throws if the page-set panel has no Style category.
            pageSetEditorPanelViewModel.SelectedCategory = pageSetEditorPanelViewModel.Categories.First(i => i.Value == PageSetSettingsCategory.Style);
        }

        private void UpdateCategories()
        {
            // The ordinal is threaded by reference through each call in this fixed order: Content,
            // Appearance, Link, AccessSettings, Preferences, PowerUser.
            var ordinal = 0;
            UpdateCategory(ref ordinal, ButtonEditorCategory.Content, !IsEditingMessageBar, null);
            UpdateCategory(ref ordinal, ButtonEditorCategory.Appearance, true, null);
            UpdateCategory(ref ordinal, ButtonEditorCategory.Link, !IsEditingMessageBar, null);
            UpdateCategory(ref ordinal, ButtonEditorCategory.AccessSettings, true, null);
            UpdateCategory(ref ordinal, ButtonEditorCategory.Preferences, !IsEditingMessageBar, null);
            // The PowerUser entry is shown only when PowerUser is true, and it is the only entry
            // given SelectPrimaryCategory as its extra argument.
            UpdateCategory(ref ordinal, ButtonEditorCategory.PowerUser, PowerUser, SelectPrimaryCategory);
        }

        private void SelectPrimaryCategory()
        {
            // Priority order: message-bar editing picks Appearance, a button selection picks
            // Content, and anything else picks None.
            if (IsEditingMessageBar)
            {
                SelectedCategory = Categories.First(i => i.Value == ButtonEditorCategory.Appearance);
            }
            else if (HasSelection)
            {
                SelectedCategory = Categories.First(i => i.Value == ButtonEditorCategory.Content);
            }
            else
            {
                // A fresh None item with a null second argument, so the setter builds no child
                // view model.
                SelectedCategory = new EnumItem<ButtonEditorCategory>(ButtonEditorCategory.None, null);
            }
        }
    }
}
