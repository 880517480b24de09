/*
 * Captures keystrokes typed anywhere in the parent window, turns each finished chord into a key
 * sequence for the view model, and manages a list of modifiers whose entries are deleted only
 * after a confirmation. Once loaded, the view listens to the window content's KeyDown, KeyUp and
 * CharacterReceived events. KeyDown records held keys by scan code in _potentialKeys, while KeyUp
 * and CharacterReceived move them into _pendingKeys as keys or typed characters. When no key is
 * held any more, KeySequence.Commit passes the collected sequence to ViewModel.ProcessKeys and
 * both collections are cleared. The key handlers do nothing while SubEditorViewModel is set or
 * while EditKeyTextBox is the event source.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using MvvmCross.Commands;
using Snap.Core.ViewModels.Editor.Common.Command.AccessIt;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.System;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.AccessIt
{
    public sealed partial class SendKeyboardKeyParametersView : ParentEditorPage
    {
        /// <summary>
        /// Shared by all instances and built once in the static constructor; it binds the view's
        /// SubEditorViewModel to the view model's SubEditorViewModel.
        /// </summary>
        static private readonly Snap.Core.Common.SimpleOneWayBindingDescription<
            SendKeyboardKeyParametersView,
            Snap.Core.ViewModels.Editor.Common.Command.AccessIt.SendKeyboardKeyParametersViewModel> BindingDescription;
        /// <summary>
        /// Resolved through the IoC container as IAccessItKeyCodeProvider and cast with as;
        /// KeySequence uses it to translate non-modifier virtual keys into keyboard events.
        /// </summary>
        private static readonly ServiceImpl.WinUiAccessItVirtualKeyMap _virtualKeyToKeyboardEventMap;

        /// <summary>
        /// Per-instance binding context; it is rebuilt in InitializeBindings and disposed in
        /// Dispose.
        /// </summary>
        private Core.Common.SimpleOneWayBindingContext<
            SendKeyboardKeyParametersView,
            Core.ViewModels.Editor.Common.Command.AccessIt.SendKeyboardKeyParametersViewModel> _bindingContext;

        /// <summary>
        /// The one list item currently showing a delete confirmation, or null when none is shown.
        /// </summary>
        private DeletableListViewItemContent _itemPendingDelete;
        /// <summary>
        /// Keys and characters released since the last commit; cleared after each commit in
        /// Content_KeyUp.
        /// </summary>
        private KeySequence _pendingKeys;
        /// <summary>
        /// Keys currently held down, keyed by hardware scan code, so a second KeyDown for a key
        /// already held adds nothing.
        /// </summary>
        private Dictionary<uint, VirtualKey> _potentialKeys;

        static SendKeyboardKeyParametersView()
        {
            _virtualKeyToKeyboardEventMap = Core.Ioc.CoreIoc.Provider.Resolve<Core.Services.IAccessItKeyCodeProvider>() as ServiceImpl.WinUiAccessItVirtualKeyMap;

            var bindingDescription = new Core.Common.SimpleOneWayBindingDescription<
                SendKeyboardKeyParametersView,
                Core.ViewModels.Editor.Common.Command.AccessIt.SendKeyboardKeyParametersViewModel>();
            bindingDescription.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);
            BindingDescription = bindingDescription;
        }

        /// <summary>
        /// Builds one chord from released keys, keeping modifier keys, other keys and typed
        /// characters apart, and is handed to the view model as an IAccessItKeySequence.
        /// </summary>
        private class KeySequence : Core.ViewModels.Editor.Common.Command.AccessIt.IAccessItKeySequence
        {
            private string _characters;
            private List<VirtualKey> _modifiers;
            private List<VirtualKey> _nonModifiers;

            public KeySequence()
            {
                Clear();
            }

            /// <summary>
            /// Text is offered only when no key was recorded; with any modifier or other key it
            /// yields an empty string and false, so the sequence is read through GetModifiers and
            /// GetKeys instead.
            /// </summary>
            public bool TryGetText(out string text)
            {
                text = "";
                if (_modifiers.Count > 0 || _nonModifiers.Count > 0)
                {
                    return false;
                }

                text = _characters;
                return true;
            }

            public IEnumerable<Core.ViewModels.Editor.Common.Command.AccessIt.AccessItModifier> GetModifiers()
            {
                foreach (var vk in _modifiers)
                {
                    yield return VirtualKeyToAccessItModifier(vk);
                }
            }

            public IEnumerable<Briteza.AccessIt.KeyboardEvent> GetKeys()
            {
                foreach (var vk in _nonModifiers)
                {
                    yield return VirtualKeyToAccessItKeyboardEvent(vk);
                }
            }

            /// <summary>
            /// Routes the key by IsModifier into the modifier list or the non-modifier list.
            /// </summary>
            public void Add(VirtualKey vk)
            {
                if (IsModifier(vk))
                {
                    _modifiers.TryAdd(vk);
                }
                else
                {
                    _nonModifiers.TryAdd(vk);
                }
            }

            /// <summary>
            /// Characters build up in typing order, so typing a then b before releasing every key
            /// gives "ab".
            /// </summary>
            public void Add(char ch)
            {
                _characters += ch;
            }

            /// <summary>
            /// Replaces the lists instead of emptying them and resets the text; the constructor
            /// calls it so the fields are never null.
            /// </summary>
            public void Clear()
            {
                _modifiers = new List<VirtualKey>();
                _nonModifiers = new List<VirtualKey>();
                _characters = string.Empty;
            }

            /// <summary>
            /// Nothing is sent for an empty sequence. Commit does not clear itself; Content_KeyUp
            /// calls Clear after it.
            /// </summary>
            public void Commit(Core.ViewModels.Editor.Common.Command.AccessIt.SendKeyboardKeyParametersViewModel viewModel)
            {
                if (_modifiers.Count == 0 && _nonModifiers.Count == 0 && string.IsNullOrEmpty(_characters))
                {
                    return;
                }

                // Shift+A traced through the handlers: CharacterReceived takes A's scan code and
                // adds "A", so only Shift is released as a key and lands here with _characters
                // "A"; Shift is dropped and "A" is sent as text. Pressing Ctrl alone gives no
                // characters, so Ctrl moves to _nonModifiers and is sent as a key.
                if (_modifiers.Count == 1 && _nonModifiers.Count == 0)
                {
                    var modifier = _modifiers[0];
                    _modifiers.Clear();

                    // A lone shift key that was used to type printable characters is dropped.
                    // Any other lone modifier key is sent as a regular key.
                    if (!string.IsNullOrEmpty(_characters))
                    {
                        switch (modifier)
                        {
                            case VirtualKey.Shift:
                            case VirtualKey.LeftShift:
                            case VirtualKey.RightShift:
                                break;
                            default:
                                _nonModifiers.Add(modifier);
                                break;
                        }
                    }
                    else
                    {
                        _nonModifiers.Add(modifier);
                    }
                }

                // Text made only of whitespace, with no keys, is sent as the Space key rather than
                // as text. A commit with nothing recorded returns earlier and never reaches this
                // test.
                if (_modifiers.Count == 0 &&
                    _nonModifiers.Count == 0 &&
                    _characters is { } &&
                    string.IsNullOrWhiteSpace(_characters))
                {
                    // The space bar, for example, reaches here as the character " " with no keys;
                    // setting _characters to null and adding Space means the view model gets a key
                    // rather than text.
                    _characters = null;
                    _nonModifiers.Add(VirtualKey.Space);
                }

                // The view model reads the sequence back through this object's methods, so the
                // adjustments above must finish before this call.
                viewModel.ProcessKeys(this);
            }

            /// <summary>
            /// Left, right and generic Shift, Control and Menu (Alt), plus both Windows keys, count
            /// as modifiers; every other key is a regular key.
            /// </summary>
            private static bool IsModifier(VirtualKey vk)
            {
                switch (vk)
                {
                    case VirtualKey.Shift:
                    case VirtualKey.Control:
                    case VirtualKey.Menu:
                    case VirtualKey.LeftWindows:
                    case VirtualKey.RightWindows:
                    case VirtualKey.LeftMenu:
                    case VirtualKey.LeftShift:
                    case VirtualKey.LeftControl:
                    case VirtualKey.RightMenu:
                    case VirtualKey.RightControl:
                    case VirtualKey.RightShift:
                        return true;
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Only keys accepted by IsModifier reach _modifiers, so Invalid is returned only for a
            /// key outside that set.
            /// </summary>
            private static Core.ViewModels.Editor.Common.Command.AccessIt.AccessItModifier VirtualKeyToAccessItModifier(VirtualKey vk)
            {
                switch (vk)
                {
                    case VirtualKey.Menu:
                    case VirtualKey.LeftMenu:
                    case VirtualKey.RightMenu:
                        return Core.ViewModels.Editor.Common.Command.AccessIt.AccessItModifier.Alt;
                    case VirtualKey.Control:
                    case VirtualKey.LeftControl:
                    case VirtualKey.RightControl:
                        return Core.ViewModels.Editor.Common.Command.AccessIt.AccessItModifier.Ctrl;
                    case VirtualKey.Shift:
                    case VirtualKey.LeftShift:
                    case VirtualKey.RightShift:
                        return Core.ViewModels.Editor.Common.Command.AccessIt.AccessItModifier.Shift;
                    case VirtualKey.LeftWindows:
                    case VirtualKey.RightWindows:
                        return Core.ViewModels.Editor.Common.Command.AccessIt.AccessItModifier.Gui;
                    default:
                        return Core.ViewModels.Editor.Common.Command.AccessIt.AccessItModifier.Invalid;
                }
            }

            /// <summary>
            /// A key missing from the shared map is sent as KeyboardEvent.None instead of raising
            /// an error.
            /// </summary>
            private static Briteza.AccessIt.KeyboardEvent VirtualKeyToAccessItKeyboardEvent(VirtualKey vk)
            {
                if (_virtualKeyToKeyboardEventMap.TryGetValue(vk, out var keyboardEvent))
                {
                    return keyboardEvent;
                }

                return Briteza.AccessIt.KeyboardEvent.None;
            }
        }

        /// <summary>
        /// List and delete-command wiring happens here, while the window key handlers wait for
        /// OnLoaded, because they need the parent window.
        /// </summary>
        public SendKeyboardKeyParametersView()
        {
            InitializeComponent();

            HeaderListView.SelectionChanged += HeaderListViewSelectionChanged;
            MainListView.ContainerContentChanging += MainListViewContainerContentChanging;

            DeleteModifierCommand = new MvxCommand<DeletableListViewItemContent>(OnDeleteClicked);
            ConfirmDeleteModifierCommand = new MvxCommand<Core.ViewModels.Common.EnumItem<Core.ViewModels.Editor.Common.Command.AccessIt.AccessItModifier>>(OnConfirmDelete);

            _potentialKeys = new Dictionary<uint, VirtualKey>();
            _pendingKeys = new KeySequence();
        }

        public Core.ViewModels.Editor.Common.Command.AccessIt.SendKeyboardKeyParametersViewModel ViewModel
        {
            get => (Core.ViewModels.Editor.Common.Command.AccessIt.SendKeyboardKeyParametersViewModel)DataContext;
        }

        public ICommand DeleteModifierCommand { get; }
        public ICommand ConfirmDeleteModifierCommand { get; }

        /// <summary>
        /// Window key handlers are attached on every load and removed on every unload, so they are
        /// active only while the view is in the tree.
        /// </summary>
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            AddKeyboardEventHandlers();
            base.OnLoaded(sender, e);
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            RemoveKeyboardEventHandlers();
            base.OnUnloaded(sender, e);
        }

        /// <summary>
        /// Any earlier binding context is disposed first, so rebuilding the bindings leaves just
        /// one active context.
        /// </summary>
        protected override void InitializeBindings()
        {
            _bindingContext?.Dispose();
            _bindingContext = null;

            _bindingContext = new Core.Common.SimpleOneWayBindingContext
                <SendKeyboardKeyParametersView,
                    Core.ViewModels.Editor.Common.Command.AccessIt.SendKeyboardKeyParametersViewModel>
            (
                this,
                ViewModel,
                BindingDescription,
                true
            );

            ViewModel.Modifiers.CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// Removes every handler this view attached, including the item handlers on containers that
        /// are still realized.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                HeaderListView.SelectionChanged -= HeaderListViewSelectionChanged;
                MainListView.ContainerContentChanging -= MainListViewContainerContentChanging;
                ViewModel.Modifiers.CollectionChanged -= OnCollectionChanged;

                // Unsubscribe Window events
                var parentWindow = this.GetParentWindow();
                if (parentWindow != null)
                {
                    parentWindow.Content.KeyDown -= Content_KeyDown;
                    parentWindow.Content.KeyUp -= Content_KeyUp;
                    parentWindow.Content.CharacterReceived -= Content_CharacterReceived;
                }

                // ContainerFromIndex returns null for items with no realized container, and the
                // pattern check skips those.
                for (int x = 0; x < MainListView.Items.Count; x++)
                {
                    if (MainListView.ContainerFromIndex(x) is ListViewItem item)
                    {
                        if (item.FindChild("ListViewItemContent") is DeletableListViewItemContent content)
                        {
                            content.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
                        }
                    }
                }

                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Cancelling first keeps at most one item showing a delete confirmation at any time.
        /// </summary>
        private void OnDeleteClicked(DeletableListViewItemContent listViewItem)
        {
            CancelDeleteConfirmation();

            _itemPendingDelete = listViewItem;

            _itemPendingDelete.ShowDeleteConfirmation();
        }

        /// <summary>
        /// The view model deletes the modifier before the pending confirmation is cleared.
        /// </summary>
        private void OnConfirmDelete(Core.ViewModels.Common.EnumItem<Core.ViewModels.Editor.Common.Command.AccessIt.AccessItModifier> meta)
        {
            ViewModel.DeleteModifierCommand.Execute(meta);

            CancelDeleteConfirmation();
        }

        /// <summary>
        /// Reports whether a confirmation was pending; the callers in this view ignore the result.
        /// </summary>
        private bool CancelDeleteConfirmation()
        {
            var returnValue = _itemPendingDelete is not null;

            _itemPendingDelete?.CancelDeleteConfirmation();
            _itemPendingDelete = null;

            return returnValue;
        }

        private void OnRequestCancelPendingDeletion(object sender, EventArgs e)
        {
            CancelDeleteConfirmation();
        }

        /// <summary>
        /// The header list acts as a menu: each entry's Tag holds the sub-editor to open, and
        /// entries without a Tag only get deselected.
        /// </summary>
        private void HeaderListViewSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if ((args.AddedItems?.FirstOrDefault() as ListViewItem) is not { } listViewItem)
            {
                return;
            }

            if (listViewItem.Tag is not null)
            {
                ViewModel.ShowSubEditor((SendKeyboardKeyParametersSubEditor)listViewItem.Tag);
            }

            // Clearing the selection lets the same entry be picked again and raise
            // SelectionChanged again.
            listViewItem.IsSelected = false;
        }

        /// <summary>
        /// Any add, remove or move in the modifier list drops a pending delete confirmation before
        /// the list animation is chosen for that action.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CancelDeleteConfirmation();

            ListViewExtensions.EnableAddDeleteAnimation(MainListView, e.Action);
        }

        /// <summary>
        /// Containers are recycled, so the item handler is attached when a container shows an item
        /// and detached when the container is cleared.
        /// </summary>
        private void MainListViewContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            if (args.ItemContainer is not null)
            {
                if (args.ItemContainer.FindChild("ListViewItemContent") is DeletableListViewItemContent content)
                {
                    if (MainListView.ItemFromContainer(args.ItemContainer) is not null)
                    {
                        content.RequestCancelPendingDeletion += OnRequestCancelPendingDeletion;
                    }
                    else
                    {
                        content.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
                    }
                }
            }
        }

        /// <summary>
        /// Only the first press of a key is recorded; auto-repeat and keys already held are
        /// skipped, and the display refreshes only when a new key is added.
        /// </summary>
        private void Content_KeyDown(object sender, KeyRoutedEventArgs args)
        {
            // When we are editing a field we let the vanilla text handling take over
            if (SubEditorViewModel is not null)
            {
                return;
            }

            // Allow normal editing of text box
            if (args.OriginalSource is TextBox source && source == EditKeyTextBox)
            {
                return;
            }

            // Ignore repeats
            if (args.KeyStatus.RepeatCount > 1)
            {
                return;
            }

            if (_potentialKeys.TryAdd(args.KeyStatus.ScanCode, args.Key))
            {
                UpdateActiveKeysText();
            }
        }

        /// <summary>
        /// A released key joins the pending sequence only if it is still held in _potentialKeys.
        /// Keys whose scan code CharacterReceived already took are not added a second time.
        /// </summary>
        private void Content_KeyUp(object sender, KeyRoutedEventArgs args)
        {
            // When we are editing a field we let the vanilla text handling take over
            if (SubEditorViewModel is not null)
            {
                return;
            }

            // Allow normal editing of text box
            if (args.OriginalSource is TextBox source && source == EditKeyTextBox)
            {
                return;
            }

            // Remove from active keys
            if (_potentialKeys.Remove(args.KeyStatus.ScanCode))
            {
                // Add to pending key sequence
                _pendingKeys.Add(args.Key);

                // Update display
                UpdateActiveKeysText();
            }

            // Add currently pending key sequences to the view model when there are no more active keys
            if (_potentialKeys.Count == 0)
            {
                _pendingKeys.Commit(ViewModel);

                _potentialKeys.Clear();
                _pendingKeys.Clear();
            }
        }

        /// <summary>
        /// Removing the scan code makes the typed character stand for its key, so the later KeyUp
        /// adds nothing; a character whose scan code is not held is ignored.
        /// </summary>
        private void Content_CharacterReceived(UIElement sender, CharacterReceivedRoutedEventArgs args)
        {
            // When we are editing a field we let the normal keyboard handling take over
            if (SubEditorViewModel is not null)
            {
                return;
            }

            // Allow normal editing of text box
            if (args.OriginalSource is TextBox source && source == EditKeyTextBox)
            {
                return;
            }

            // Ignore invisible characters
            if (!IsPrintableCharacter(args.Character))
            {
                return;
            }

            // Check if this came from actual keyboard input by looking for matching scancode
            if (_potentialKeys.Remove(args.KeyStatus.ScanCode))
            {
                _pendingKeys.Add(args.Character);

                UpdateActiveKeysText();
            }
        }

        /// <summary>
        /// Codes 0 to 31 and 127 are rejected; every other character, space included, counts as
        /// printable.
        /// </summary>
        private bool IsPrintableCharacter(char ch)
        {
            switch (ch)
            {
                case >= (char)0 and <= (char)31: // Control characters
                case (char)127: // DELETE
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Joins the held keys with "+" in the dictionary's enumeration order, so holding Control
        /// and A shows "Control+A"; with nothing held the text becomes empty.
        /// </summary>
        private void UpdateActiveKeysText()
        {
            if (ViewModel is null)
            {
                return;
            }

            using var enumerator = _potentialKeys.GetEnumerator();

            var pressedKeys = new StringBuilder();

            var hasMoreElements = enumerator.MoveNext();
            while (hasMoreElements)
            {
                var key = enumerator.Current.Value;
                // The enumerator is advanced before appending, so the code knows whether this is
                // the last key and leaves out the trailing "+".
                hasMoreElements = enumerator.MoveNext();

                if (!hasMoreElements)
                {
                    pressedKeys.Append($"{key}");
                }
                else
                {
                    pressedKeys.Append($"{key}+");
                }
            }

            ViewModel.ActiveKeysText = pressedKeys.ToString();
        }

        /// <summary>
        /// Listening on the window's root content catches key presses anywhere in the window, not
        /// just in this view; without a parent window nothing is attached.
        /// </summary>
        private void AddKeyboardEventHandlers()
        {
            var parentWindow = this.GetParentWindow();
            if (parentWindow != null)
            {
                parentWindow.Content.KeyDown += Content_KeyDown;
                parentWindow.Content.KeyUp += Content_KeyUp;

                parentWindow.Content.CharacterReceived += Content_CharacterReceived;
            }
        }

        /// <summary>
        /// Must run against the same window as AddKeyboardEventHandlers so that it removes the
        /// handlers that were attached.
        /// </summary>
        private void RemoveKeyboardEventHandlers()
        {
            var parentWindow = this.GetParentWindow();
            if (parentWindow != null)
            {
                parentWindow.Content.KeyDown -= Content_KeyDown;
                parentWindow.Content.KeyUp -= Content_KeyUp;

                parentWindow.Content.CharacterReceived -= Content_CharacterReceived;
            }
        }
    }
}
