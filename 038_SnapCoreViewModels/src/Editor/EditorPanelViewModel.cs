/*
 * Drives the editor panel for a page set. It follows a page set view model down to its page set
 * editor, mirrors that editor's selection and marquee state, and picks the child editor view model
 * to show. Setting PageSetViewModel sets PageSet, which swaps Editor; that rebuilds the one-way
 * binding context and hands the editor to the current child view model. Selection, Mode and
 * marquee changes feed EditorPanelMode, and each can run ToggleCollapsedCommand to open a
 * collapsed drawer. The _collapsed and _expandOnSelection fields are shared by these paths and
 * decide whether a selection opens the drawer.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;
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
using Snap.Core.ViewModels.Editor.Button;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Core.ViewModels.Editor.SystemSettings;
using Snap.Core.ViewModels.Editor.UserSettings;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Editor
{
    public class EditorPanelViewModel : SnapViewModelBase, IDisposable, ILocalizable
    {
        /// <summary>
        /// Shared by every instance: it is built once in the static constructor and passed to each
        /// binding context that the Editor setter creates.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<EditorPanelViewModel, IPageSetEditor> EditorBindingDescription;

        /// <summary>
        /// Shown on the toggle button while the panel is collapsed, and _expandedImage otherwise;
        /// the Collapsed setter swaps between the two.
        /// </summary>
        private readonly IBritezaImage _collapsedImage;

        private readonly IBritezaImage _expandedImage;

        private readonly ISnapLayout _snapLayout;

        private SimpleOneWayBindingContext<EditorPanelViewModel, ButtonSelections> _buttonSelectionsBindingContext;

        private bool _collapsed;

        private IPageSetEditor _editor;

        private SimpleOneWayBindingContext<EditorPanelViewModel, IPageSetEditor> _editorBindingContext;

        private EditorPanelMode _editorPanelMode;

        /// <summary>
        /// Set to true on every Mode change and back to false whenever the panel is expanded. A
        /// selection therefore opens a collapsed drawer automatically only until the first
        /// expansion after a mode change.
        /// </summary>
        private bool _expandOnSelection;

        private bool _marqueeSelectEnabled;

        private PageSetMode _mode;

        private EntityModel.PageSet _pageSet;

        private PageSetViewModel _pageSetViewModel;

        /// <summary>
        /// Weak subscription to the collection currently held in Selection. Each assignment to
        /// Selection disposes and replaces it, so only one collection at a time feeds
        /// OnSelectionChanged.
        /// </summary>
        private MvxNotifyCollectionChangedEventSubscription _selectionChangedEventSubscription;

        private ButtonSelections _buttonSelections;

        private IBritezaImage _toggleCollapsedButtonImage;

        private string _editButtonLabel;

        private string _editPageLabel;

        private string _editPageSetSettingsLabel;

        private string _editUserSettingsLabel;

        private string _editSystemSettingsLabel;

        private bool _isPanelHeaderDragging;

        private IEditorViewModel _editorViewModel;

        private IMvxCommand _toggleCollapsedCommand;

        private IMvxCommand _panelHeaderDidStartDragging;

        private IMvxCommand _panelHeaderDidContinueDragging;

        private IMvxCommand _panelHeaderDidEndDragging;
        
        /// <summary>
        /// Runs once for the type before any instance exists, so EditorBindingDescription is ready
        /// when the Editor setter first builds a binding context.
        /// </summary>
        static EditorPanelViewModel()
        {
            // Add bindings between the view model and the IPageSetEditor.
            var editorBindingDescription = new SimpleOneWayBindingDescription<EditorPanelViewModel, IPageSetEditor>();
            // The first lambda names the view-model property and the second the editor property;
            // the Selection and MarqueeSelectEnabled setters hold the side effects tied to these
            // two pairs.
            editorBindingDescription.Add(vm => vm.Selection, m => m.Selection);
            editorBindingDescription.Add(vm => vm.MarqueeSelectEnabled, m => m.MarqueeSelectEnabled);
            EditorBindingDescription = editorBindingDescription;
        }
        
        public EditorPanelViewModel(ISnapLayout snapLayout)
        {
            _snapLayout = snapLayout;
            // Goes through the setter rather than the field, so OnSelectionChanged runs and
            // Selection and ButtonSelections changes are raised from the start.
            ButtonSelections = new ButtonSelections();

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            ResizeImage = resourceService.GetImage("grabber.emf");
            _collapsedImage = resourceService.GetImage("double_chevron_up.emf");
            _expandedImage = resourceService.GetImage("double_chevron_down.emf");
            // _collapsed is still false at this point, so the panel starts with the expanded
            // image.
            ToggleCollapsedButtonImage = _collapsed ? _collapsedImage : _expandedImage;

            // Setup notification.
            _snapLayout.SafeWeakSubscribe<float>(nameof(_snapLayout.BottomAttachedKeyboardHeight), (sender, args) =>
            {
                // Synchronize grabber.
                RaisePropertyChanged(() => ShowGrabber);
            });

            // Fills the five label properties before any view reads them; Localize can be called
            // again later to refresh them.
            Localize();
        }

        public ButtonSelections ButtonSelections
        {
            get
            {
                return _buttonSelections;
            }
            private set
            {
                if (Equals(_buttonSelections, value)) { return; }

                _buttonSelections = value;
                // Applies the selection rules to the new ButtonSelections' collection before
                // listeners hear of the change.
                OnSelectionChanged();
                RaisePropertyChanged(() => Selection);
                RaisePropertyChanged(() => ButtonSelections);
            }
        }

        public PageSetViewModel PageSetViewModel
        {
            get
            {
                return _pageSetViewModel;
            }
            set
            {
                if (Equals(_pageSetViewModel, value)) { return; }

                _pageSetViewModel = value;
                RaisePropertyChanged(() => PageSetViewModel);

                // A null view model gives a null PageSet, which in turn leaves Editor null.
                PageSet = _pageSetViewModel?.PageSet;
            }
        }

        private EntityModel.PageSet PageSet
        {
            get
            {
                return _pageSet;
            }
            set
            {
                if (Equals(_pageSet, value)) { return; }

                // Clearing Editor first disposes the old binding context and drops the selection
                // before the switch. If the new page set returns the same editor instance, the
                // Editor setter still runs again and rebuilds the binding.
                Editor = null;

                _pageSet = value;
                RaisePropertyChanged(() => PageSet);

                if (_pageSet != null)
                {
                    Editor = _pageSet.Editor;
                }
            }
        }

        public IPageSetEditor Editor
        {
            get
            {
                return _editor;
            }
            set
            {
                if (Equals(_editor, value)) { return; }

                // The old binding context is released before _editor changes, so the old editor is
                // no longer bound to this view model.
                _editorBindingContext?.Dispose();
                _editorBindingContext = null;

                _editor = value;
                RaisePropertyChanged(() => Editor);

                if (_editor != null)
                {
                    _editorBindingContext = new SimpleOneWayBindingContext<EditorPanelViewModel, IPageSetEditor>(this, _editor, EditorBindingDescription, true);
                }
                else
                {
                    // With no editor there is nothing to mirror, so the selection collection is
                    // dropped; the Selection setter also removes its collection subscription.
                    Selection = null;
                }

                if (EditorViewModel != null)
                {
                    // Keeps the open child panel on the same editor as this view model; panels
                    // created later get Editor from the EditorPanelMode setter.
                    EditorViewModel.Editor = _editor;
                }
            }
        }

        public ReadOnlyObservableCollection<ISelectable> Selection
        {
            get
            {
                // Reads null once Dispose has set ButtonSelections to null.
                return ButtonSelections?.Selections;
            }
            set
            {
                // Compared through the getter, so assigning the collection that is already held
                // keeps the existing subscription.
                if (Equals(Selection, value)) { return; }

                _selectionChangedEventSubscription?.Dispose();
                _selectionChangedEventSubscription = null;

                ButtonSelections.Selections = value;

                if (value != null)
                {
                    // Only collection changes after this point reach OnSelectionChanged; the
                    // assignment itself does not run the selection rules.
                    _selectionChangedEventSubscription = value.WeakSubscribe(OnSelectionChanged);
                }

                RaisePropertyChanged(() => Selection);
            }
        }

        public IBritezaImage ToggleCollapsedButtonImage
        {
            get
            {
                return _toggleCollapsedButtonImage;
            }
            private set
            {
                if (Equals(_toggleCollapsedButtonImage, value)) { return; }

                _toggleCollapsedButtonImage = value;
                RaisePropertyChanged(() => ToggleCollapsedButtonImage);
            }
        }

        public IBritezaImage ResizeImage { get; }

        public string EditButtonLabel
        {
            get
            {
                return _editButtonLabel;
            }
            private set
            {
                if (string.Equals(_editButtonLabel, value, StringComparison.Ordinal)){ return; }
                
                _editButtonLabel = value;
                RaisePropertyChanged(() => EditButtonLabel);
            }
        }

        public string EditPageLabel
        {
            get
            {
                return _editPageLabel;
            }
            private set
            {
                if(string.Equals(_editPageLabel, value, StringComparison.Ordinal)){ return; }
                
                _editPageLabel = value;
                RaisePropertyChanged(() => EditPageLabel);
            }
        }

        public string EditPageSetSettingsLabel
        {
            get
            {
                return _editPageSetSettingsLabel;
            }
            private set
            {
                if(string.Equals(_editPageSetSettingsLabel, value, StringComparison.Ordinal)){ return; }

                _editPageSetSettingsLabel = value;
                RaisePropertyChanged(() => EditPageSetSettingsLabel);
            }
        }

        public string EditUserSettingsLabel
        {
            get
            {
                return _editUserSettingsLabel;
            }
            private set
            {
                if(string.Equals(_editUserSettingsLabel, value, StringComparison.Ordinal)){ return; }

                _editUserSettingsLabel = value;
                RaisePropertyChanged(() => EditUserSettingsLabel);
            }
        }

        public string EditSystemSettingsLabel
        {
            get
            {
                return _editSystemSettingsLabel;
            }
            private set
            {
                if(string.Equals(_editSystemSettingsLabel, value, StringComparison.Ordinal)){ return; }

                _editSystemSettingsLabel = value;
                RaisePropertyChanged(() => EditSystemSettingsLabel);
            }
        }

        public PageSetMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                if (_mode == value) { return; }

                _mode = value;
                RaisePropertyChanged(() => Mode);

                // Each mode change re-arms automatic expansion on selection.
                _expandOnSelection = true;

                if (_mode == PageSetMode.Edit)
                {
                    // Entering Edit resets the selection state and opens the Buttons panel; any
                    // other mode closes the child panel by switching to None.
                    SetInitialState();
                }
                else
                {
                    EditorPanelMode = EditorPanelMode.None;
                }
            }
        }

        public bool MarqueeSelectEnabled
        {
            get
            {
                return _marqueeSelectEnabled;
            }
            set
            {
                if (_marqueeSelectEnabled == value) { return; }

                _marqueeSelectEnabled = value;
                RaisePropertyChanged(() => MarqueeSelectEnabled);

                // While marquee selection is on, OnSelectionChanged holds back expansion, and this
                // branch catches up when marquee is turned off. Example: marquee is on and the
                // user drags over three buttons, so the drawer stays collapsed; marquee then goes
                // off with Count 3 and expansion still armed, so the toggle command runs.
                if (!value && _collapsed && _expandOnSelection && Selection.Count > 0)
                {
                    ToggleCollapsedCommand?.Execute();
                }
            }
        }

        public bool Collapsed
        {
            get
            {
                return _collapsed;
            }
            set
            {
                if (_collapsed == value) { return; }

                _collapsed = value;
                // ShowGrabber is computed from Collapsed, so its change is raised here too.
                RaisePropertyChanged(() => ShowGrabber);
                RaisePropertyChanged(() => Collapsed);

                if (!_collapsed)
                {
                    // Once the panel has been expanded, a later collapse is not undone by new
                    // selections until Mode changes again.
                    _expandOnSelection = false;
                }

                ToggleCollapsedButtonImage = _collapsed ? _collapsedImage : _expandedImage;
            }
        }

        /// <summary>
        /// True only when expanded and no keyboard is attached at the bottom. For example, a
        /// keyboard height of 250 hides the grabber even while the panel is expanded.
        /// </summary>
        public bool ShowGrabber => !Collapsed && _snapLayout.BottomAttachedKeyboardHeight <= 0;

        public bool IsPanelHeaderDragging
        {
            get
            {
                return _isPanelHeaderDragging;
            }
            set
            {
                if (_isPanelHeaderDragging == value) { return; }

                _isPanelHeaderDragging = value;
                RaisePropertyChanged(() => IsPanelHeaderDragging);
            }
        }

        public IEditorViewModel EditorViewModel
        {
            get
            {
                return _editorViewModel;
            }
            private set
            {
                if (Equals(_editorViewModel, value)) { return; }

                _editorViewModel = value;
                RaisePropertyChanged(() => EditorViewModel);
            }
        }

        public EditorPanelMode EditorPanelMode
        {
            get
            {
                return _editorPanelMode;
            }
            set
            {
                if (_editorPanelMode == value) { return; }

                _editorPanelMode = value;
                RaisePropertyChanged(() => EditorPanelMode);

                var editingContextService = CoreIoc.Provider.Resolve<IEditingContextService>();
                // The service is told after _editorPanelMode already holds the new value but
                // before the child view model for that mode is built.
                editingContextService.RaiseEditingContextAboutToChange(new EditingContextSettingsPanelChangedArgs(_editorPanelMode));


                // Each mode gets a new child view model bound to the current Editor, and the
                // Buttons panel also shares ButtonSelections. None, and any value not listed,
                // leave no child panel.
                switch (_editorPanelMode)
                {
                    case EditorPanelMode.Buttons:
                        EditorViewModel = new ButtonEditorPanelViewModel(Editor, ButtonSelections);
                        break;
                    case EditorPanelMode.Page:
                        EditorViewModel = new PageEditorPanelViewModel(Editor);
                        break;
                    case EditorPanelMode.PageSetSettings:
                        EditorViewModel = new PageSetSettingsPanelViewModel(Editor);
                        break;
                    case EditorPanelMode.UserSettings:
                        EditorViewModel = new UserSettingsPanelViewModel(Editor);
                        break;
                    case EditorPanelMode.SystemSettings:
                        EditorViewModel = new SystemSettingsPanelViewModel(Editor);
                        break;
                    default:
                        EditorViewModel = null;
                        break;
                }

                // Make sure when the user selects a different panel, the editor drawer opens.
                if (_collapsed && EditorViewModel != null)
                {
                    ToggleCollapsedCommand.Execute();
                }
            }
        }

        /// <summary>
        /// This class never assigns the command itself; every expansion path here calls Execute on
        /// whatever command was supplied through this setter.
        /// </summary>
        public IMvxCommand ToggleCollapsedCommand
        {
            get
            {
                return _toggleCollapsedCommand;
            }
            set
            {
                if (Equals(_toggleCollapsedCommand, value)) { return; }

                _toggleCollapsedCommand = value;
                RaisePropertyChanged(() => ToggleCollapsedCommand);
            }
        }

        /// <summary>
        /// Like ToggleCollapsedCommand, the three drag commands are only stored and announced here;
        /// nothing in this class executes them.
        /// </summary>
        public IMvxCommand PanelHeaderDidStartDragging
        {
            get { return _panelHeaderDidStartDragging; }
            set
            {
                if (Equals(_panelHeaderDidStartDragging, value)) { return; }

                _panelHeaderDidStartDragging = value;
                RaisePropertyChanged(() => PanelHeaderDidStartDragging);
            }
        }

        public IMvxCommand PanelHeaderDidContinueDragging
        {
            get { return _panelHeaderDidContinueDragging; }
            set
            {
                if (Equals(_panelHeaderDidContinueDragging, value)) { return; }

                _panelHeaderDidContinueDragging = value;
                RaisePropertyChanged(() => PanelHeaderDidContinueDragging);
            }
        }

        public IMvxCommand PanelHeaderDidEndDragging
        {
            get { return _panelHeaderDidEndDragging; }
            set
            {
                if (Equals(_panelHeaderDidEndDragging, value)) { return; }

                _panelHeaderDidEndDragging = value;
                RaisePropertyChanged(() => PanelHeaderDidEndDragging);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Implementation of ILocalizable

        public void Localize()
        {
            EditButtonLabel = Strings.EditButtonLabel;
            EditPageLabel = Strings.EditPageLabel;
            EditPageSetSettingsLabel = Strings.EditorPanelPageSet;
            EditUserSettingsLabel = Strings.EditUserSettingsLabel;
            EditSystemSettingsLabel = Strings.EditSystemSettingsLabel;
            // Lets the open child panel refresh its own text; nothing happens when no panel is
            // open.
            EditorViewModel?.TryLocalize();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Adapter that lets the collection-changed subscription made in the Selection setter reach
        /// the parameterless rules below.
        /// </summary>
        private void OnSelectionChanged(object sender, NotifyCollectionChangedEventArgs propertyChangedEventArgs)
        {
            OnSelectionChanged();
        }

        #endregion

        #region Utility

        /// <summary>
        /// Runs when ButtonSelections is replaced and whenever the subscribed selection collection
        /// changes.
        /// </summary>
        private void OnSelectionChanged()
        {
            // If there is a selection don't allow to go to the Summary panel.
            if (Selection?.Count > 0 && EditorPanelMode != EditorPanelMode.Buttons)
            {
                // Switching here builds a ButtonEditorPanelViewModel and, if the panel is
                // collapsed, can already run the toggle command through the EditorPanelMode
                // setter.
                EditorPanelMode = EditorPanelMode.Buttons;
            }

            // Automatically expand the drawer on settable selection.
            if (Selection != null && Selection.Count != 0 && _expandOnSelection && _collapsed && !Editor.MarqueeSelectEnabled)
            {
                // Reached only when the selection is non-empty, expansion is armed, the panel is
                // collapsed and the editor is not in marquee selection. _collapsed is read after
                // any mode switch made above.
                ToggleCollapsedCommand.Execute();
            }
        }

        private void SetInitialState()
        {
            // Resets the shared ButtonSelections before the Buttons panel is rebuilt around it.
            ButtonSelections.PrepareForReuse();
            // Going through None first forces the EditorPanelMode setter to run even when the mode
            // is already Buttons. A fresh Buttons panel is then created and the editing context
            // service is notified again.
            EditorPanelMode = EditorPanelMode.None;
            EditorPanelMode = EditorPanelMode.Buttons;
            if (Editor != null)
            {
                // Edit mode always starts with multiple selection turned off.
                Editor.MultipleSelectionEnabled = false;
            }
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Bindings and the collection subscription are released before the editor's
                // selection is cleared.
                _editorBindingContext?.Dispose();
                _editorBindingContext = null;

                _buttonSelectionsBindingContext?.Dispose();
                _buttonSelectionsBindingContext = null;

                _selectionChangedEventSubscription?.Dispose();
                _selectionChangedEventSubscription = null;

                Editor?.ClearSelection();
                ButtonSelections?.Dispose();
                // Assigning null through the setter raises the Selection and ButtonSelections
                // changes, and Selection reads null from then on.
                ButtonSelections = null;
            }
        }
        #endregion
    }
}
