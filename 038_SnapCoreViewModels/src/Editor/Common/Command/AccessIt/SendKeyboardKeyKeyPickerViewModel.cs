/*
 * Lets the user pick which key an AccessItSendKey command sends, writing each choice straight back
 * into that command. The list always begins with one editable custom-text item. The key items
 * supplied by an optional key code provider follow it. The constructor picks the starting
 * selection from the command's current KeyText or KeyCodes, then localizes titles and key labels.
 * All selection changes pass through UpdateSelection, which keeps exactly one of KeyCodes or
 * KeyText set on the command. Only the public SelectedItem setter invokes the value-selected
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.ViewModels;
using Snap.Core.Commands.AccessIt;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Briteza.AccessIt;

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt;

public class SendKeyboardKeyKeyPickerViewModel : SnapViewModelBase, IEditorViewModel, IMvxViewModel, ILocalizable
{
    /// <summary>
    /// The command being edited; selection and custom-text changes are written into it immediately.
    /// </summary>
    private readonly AccessItSendKey _command;
    private readonly IAccessItKeyCodeProvider? _keyCodeProvider;
    private readonly string _parentTitleKey;
    private readonly string _titleKey;
    private readonly Action _valueSelectedAction;
    private SendKeyboardKeyItem _selectedItem;

    private string? _title;
    private string? _parentTitle;
    private string? _customText;

    private IPageSetEditor _editor;

    public SendKeyboardKeyKeyPickerViewModel(string titleKey, string parentTitleKey, Action valueSelectedAction, AccessItSendKey editedCommand)
    {
        _titleKey = titleKey;
        _parentTitleKey = parentTitleKey;
        _valueSelectedAction = valueSelectedAction;
        _command = editedCommand;

        // When no provider resolves, Keys is never assigned and stays null, leaving only the
        // custom-text item in AllKeyItems.
        CoreIoc.Provider.TryResolve<IAccessItKeyCodeProvider>(out _keyCodeProvider);

        // The custom-text item starts with the command's existing text and KeyEvent set to
        // KeyboardEvent.None.
        EditedKeyItem = new SendKeyboardKeyItem(this)
        {
            KeyEvent = KeyboardEvent.None,
            KeyText = _command.KeyText,
            IsSelected = false
        };

        if (_keyCodeProvider is not null)
        {
            // Key labels start as null and are filled by the Localize call at the end of the
            // constructor.
            Keys = _keyCodeProvider.GetKeyCodeEvents()
                .Select(kevent => new SendKeyboardKeyItem(this)
                {
                    KeyEvent = kevent,
                    KeyText = null,
                    IsSelected = false
                })
                .ToList();
        }

        // Putting the custom-text item first keeps it at index 0 of AllKeyItems.
        var allKeys = new List<SendKeyboardKeyItem> { EditedKeyItem };
        if (Keys is not null)
        {
            allKeys.AddRange(Keys);
        }

        AllKeyItems = allKeys;

        // Text takes priority over key codes. With KeyText "abc" and KeyCodes set, the custom item
        // is selected and UpdateSelection then clears KeyCodes. A null action means construction
        // never fires the callback.
        if (!string.IsNullOrEmpty(_command.KeyText))
        {
            UpdateSelection(EditedKeyItem, null);
        }
        else if (_command.KeyCodes is { Length: > 0 })
        {
            // Matching compares key sequences in order. If nothing matches, FirstOrDefault gives
            // null, and UpdateSelection returns early because null equals the unset selection.
            UpdateSelection(Keys?.FirstOrDefault(item => item.KeyEvent.Keys.SequenceEqual(_command.KeyCodes)), null);
        }

        Localize();
    }

    public string? Title
    {
        get => _title;
        private set
        {
            if (string.Equals(_title, value, StringComparison.Ordinal))
            {
                return;
            }

            _title = value;
            RaisePropertyChanged(nameof(Title));
        }
    }

    public string? ParentTitle
    {
        get => _parentTitle;
        private set
        {
            if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
            {
                return;
            }

            _parentTitle = value;
            RaisePropertyChanged(nameof(ParentTitle));
        }
    }

    public string? CustomText
    {
        get => _customText;
        private set
        {
            if (string.Equals(_customText, value, StringComparison.Ordinal))
            {
                return;
            }

            _customText = value;
            RaisePropertyChanged(nameof(CustomText));
        }
    }

    public SendKeyboardKeyItem EditedKeyItem { get; }

    public IReadOnlyList<SendKeyboardKeyItem> Keys { get; }

    /// <summary>
    /// All key items, the edit key item will appear first followed by the remaining key items
    /// </summary>
    public IReadOnlyList<SendKeyboardKeyItem> AllKeyItems { get; }

    public string? EditedKeyText
    {
        get => EditedKeyItem.KeyText;
        set
        {
            if (string.Equals(EditedKeyText, value, StringComparison.Ordinal))
            {
                return;
            }

            // The command and the item are updated before UpdateSelection. Text reaches the
            // command even when the custom item is already selected and UpdateSelection returns
            // early. Empty text leaves any other current selection in place.
            _command.KeyText = value;
            EditedKeyItem.KeyText = value;

            UpdateSelection(EditedKeyItem, null);

            RaisePropertyChanged(nameof(EditedKeyText));
        }
    }

    public SendKeyboardKeyItem SelectedItem
    {
        get => _selectedItem;
        // This is the only path that passes the value-selected callback, so it fires only for
        // selections made through this property.
        set => UpdateSelection(value, _valueSelectedAction);
    }

    public IPageSetEditor? Editor
    {
        get => _editor;
        set
        {
            if (Equals(_editor, value))
            {
                return;
            }

            _editor = value;
            RaisePropertyChanged(nameof(Editor));
        }
    }

    public void Localize()
    {
        Title = _titleKey.Localize();
        ParentTitle = _parentTitleKey.Localize();
        CustomText = Strings.AccessItSendKeyboardKeyCustomKeyText;

        // Keys is non-null only when the provider resolved, which makes the null-forgiving access
        // below hold.
        foreach (SendKeyboardKeyItem item in Keys ?? Enumerable.Empty<SendKeyboardKeyItem>())
        {
            // The boolean result is ignored, and whatever keyText the call yields becomes the
            // label.
            _keyCodeProvider!.TryGetTextForKeyCodes(item.KeyEvent.Keys.ToArray(), out var keyText);

            item.KeyText = keyText;
        }
    }

    private void UpdateSelection(SendKeyboardKeyItem? newItem, Action? postUpdateAction)
    {
        // Ignore update if no change, ignore the edited key item if it hasn't been filled
        if (_selectedItem == newItem || newItem == EditedKeyItem && string.IsNullOrEmpty(EditedKeyItem.KeyText))
        {
            return;
        }

        if (_selectedItem is not null)
        {
            _selectedItem.IsSelected = false;
        }

        // A null item clears the selection without touching the command, and SelectedItem change
        // is still raised.
        _selectedItem = newItem!;

        if (_selectedItem is not null)
        {
            _selectedItem.IsSelected = true;

            // KeyCodes and KeyText are mutually exclusive on the command: setting one always nulls
            // the other.
            if (_selectedItem == EditedKeyItem)
            {
                _command.KeyCodes = null;
                _command.KeyText = _selectedItem.KeyText;
            }
            else
            {
                _command.KeyCodes = _selectedItem.KeyEvent.Keys.ToArray();
                _command.KeyText = null;
            }
        }

        RaisePropertyChanged(nameof(SelectedItem));

        // The callback runs last, after the command and SelectedItem already reflect the new
        // choice.
        postUpdateAction?.Invoke();
    }
}
