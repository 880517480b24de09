/*
 * Edits an AccessItSendKey command's key, hold flag, delay and modifier keys, and writes each
 * change straight into the command object. Init copies the command back into view state: the
 * Modifiers list, the key display text and the editable key text. It runs at construction, at the
 * end of ProcessKeys, and whenever the key picker sub editor closes. The command stores modifiers
 * as a byte bitmask with separate left and right bits, while the view shows AccessItModifier
 * kinds. Adding a modifier sets its left bit, and deleting one clears both bits. Sub editors open
 * by assigning SubEditorViewModel and close themselves through callbacks that set it back to null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Commands;
using Snap.Core.Commands.AccessIt;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Briteza.AccessIt;

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt;

public class SendKeyboardKeyParametersViewModel : SnapViewModelBase, ICommandParametersEditorViewModel
{
    #region Fields
    
    /// <summary>
    /// TryResolve may leave this null when nothing is registered, so GetTextForKeyCodes checks for
    /// null before using it.
    /// </summary>
    private readonly IAccessItKeyCodeProvider _accessItKeyCodeTextProvider;
    private readonly AccessItSendKey _command;
    private readonly CommandDictionary _commands;
    /// <summary>
    /// The left and right events for each modifier kind. Init and the delete command scan this
    /// array to translate between the command's modifier byte and AccessItModifier values.
    /// </summary>
    private readonly KeyboardEvent[] _keyboardModifiers;
    private readonly Action _onDone;
    private readonly string _parentTitleKey;
    
    private string _editedKeyText;
    /// <summary>
    /// True only while Init runs, so that assigning EditedKeyText refreshes the view without
    /// writing the value back into the command.
    /// </summary>
    private bool _initializing;
    
    #endregion

    #region Localization
    
    private string _pageTitleText;
    private string _parentTitle;
    private string _keyText;
    private string _addModifierText;
    private string _deleteModifierText;
    private string _keyDisplayText;
    private string _holdText;
    private string _modifiersText;
    private string _activeKeysText;
    private string _delayKeyText;
    private bool _isKeyTextEditable;
    
    #endregion

    #region Constructor

    public SendKeyboardKeyParametersViewModel(AccessItSendKey command, IPageSetEditor editor, string parentTitleKey, Action onDone)
    {
        _command = command;
        _parentTitleKey = parentTitleKey;
        _onDone = onDone;

        Editor = editor;

        // Init fields
        CoreIoc.Provider.TryResolve(out _accessItKeyCodeTextProvider);
        _commands = new CommandDictionary();
        _keyboardModifiers =
        [
            KeyboardEvent.LCtrl, KeyboardEvent.LShift, KeyboardEvent.LAlt, KeyboardEvent.LGui,
            KeyboardEvent.RCtrl, KeyboardEvent.RShift, KeyboardEvent.RAlt, KeyboardEvent.RGui
        ];
        // The list must exist before Init, which clears and refills it.
        Modifiers = [];
        
        // Init fills Modifiers and the key display from the command, and Localize then sets the
        // fixed label texts.
        Init();
        Localize();
    }

    #endregion

    public Type ActualViewModelType { get; } = typeof(SendKeyboardKeyParametersViewModel);

    /// <summary>
    /// Init fills this with one entry for each of the eight events in _keyboardModifiers whose bits
    /// are all set on the command's modifier byte. The delete command removes entries and
    /// OnNewModifierSelected adds them.
    /// </summary>
    public ObservableCollection<EnumItem<AccessItModifier>> Modifiers { get; }

    #region Localization Properties

    public string ParentTitle
    {
        get => _parentTitle;
        private set
        {
            if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
            {
                return;
            }

            _parentTitle = value;
            RaisePropertyChanged();

        }
    }

    public string KeyText
    {
        get => _keyText;
        private set
        {
            if (string.Equals(_keyText, value, StringComparison.Ordinal))
            {
                return;
            }

            _keyText = value;
            RaisePropertyChanged();
        }
    }

    public string AddModifierText
    {
        get => _addModifierText;
        private set
        {
            if (string.Equals(_addModifierText, value, StringComparison.Ordinal))
            {
                return;
            }

            _addModifierText = value;
            RaisePropertyChanged();
        }
    }

    public string DeleteModifierText
    {
        get => _deleteModifierText;
        private set
        {
            if (string.Equals(_deleteModifierText, value, StringComparison.Ordinal))
            {
                return;
            }

            _deleteModifierText = value;
            RaisePropertyChanged();
        }
    }

    public string KeyDisplayText
    {
        get => _keyDisplayText;
        private set
        {
            if (string.Equals(_keyDisplayText, value, StringComparison.Ordinal))
            {
                return;
            }

            _keyDisplayText = value;
            RaisePropertyChanged();
        }
    }

    public string HoldText
    {
        get => _holdText;
        private set
        {
            if (string.Equals(_holdText, value, StringComparison.Ordinal))
            {
                return;
            }

            _holdText = value;
            RaisePropertyChanged();
        }
    }

    public string ModifiersText
    {
        get => _modifiersText;
        private set
        {
            if (string.Equals(_modifiersText, value, StringComparison.Ordinal))
            {
                return;
            }

            _modifiersText = value;
            RaisePropertyChanged();
        }
    }

    public string ActiveKeysText
    {
        get => _activeKeysText;
        set
        {
            if (string.Equals(_activeKeysText, value, StringComparison.Ordinal))
            {
                return;
            }

            _activeKeysText = value;
            RaisePropertyChanged();
        }
    }

    public string DelayKeyText
    {
        get => _delayKeyText;
        private set
        {
            if (string.Equals(_delayKeyText, value, StringComparison.Ordinal))
            {
                return;
            }

            _delayKeyText = value;
            RaisePropertyChanged();
        }
    }
    
    #endregion

    public bool IsKeyTextEditable
    {
        get => _isKeyTextEditable;
        private set
        {
            if (_isKeyTextEditable == value)
            {
                return;
            }

            _isKeyTextEditable = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// DelayTime is divided by 1000 and shown with one decimal and an "s" suffix, so 1500 reads
    /// 1.5s and 2000 reads 2.0s (the decimal separator follows the current culture). A delay of 0
    /// shows the localized "none" text instead.
    /// </summary>
    public string DelayTimeText
    {
        get
        {
            if (DelayTime != 0)
            {
                return $"{DelayTime / 1000f:F1}s";
            }

            return Strings.AccessItEventDelayNone;
        }
    }

    /// <summary>
    /// A computed value, so OnModifiersChanged raises its change notification whenever the list
    /// changes.
    /// </summary>
    public bool HasModifiers => Modifiers.Count > 0;

    /// <summary>
    /// The SubEditorViewModel setter raises the change for this value, because it is derived from
    /// that property.
    /// </summary>
    public bool IsSubEditorOpen => SubEditorViewModel != null;

    #region AccessItInputEvent KeyText

    /// <summary>
    /// Outside Init, every change is copied into _command.KeyText. Init first sets this to null and
    /// then restores the command's text, if any, while _initializing blocks that write-back.
    /// </summary>
    public string EditedKeyText
    {
        get => _editedKeyText;
        set
        {
            if (string.Equals(_editedKeyText, value, StringComparison.Ordinal))
            {
                return;
            }

            _editedKeyText = value;
            RaisePropertyChanged();

            if (!_initializing)
            {
                _command.KeyText = _editedKeyText;
            }
        }
    }

    #endregion

        #region AccessItInputEvent HoldKey

    /// <summary>
    /// Has no backing field; it reads and writes the command's Hold flag directly.
    /// </summary>
    public bool HoldKey
    {
        get => _command.Hold;
        set
        {
            if (HoldKey == value)
            {
                return;
            }

            _command.Hold = value;
            RaisePropertyChanged();
        }
    }

    #endregion

    #region AccessItInputEvent DelayTime

    /// <summary>
    /// The delay sub editor binds to this property by name. Because DelayTimeText is derived from
    /// it, a change raises notifications for both.
    /// </summary>
    public int DelayTime
    {
        get => _command.Delay;
        set
        {
            if (DelayTime == value)
            {
                return;
            }

            _command.Delay = value;

            RaisePropertyChanged(nameof(DelayTimeText));
            RaisePropertyChanged();
        }
    }

    #endregion

    #region AccessItInputEvent Modifiers

    /// <summary>
    /// The modifier picker writes the chosen value here by property name. The change also re-raises
    /// both modifier commands so that bindings read them again.
    /// </summary>
    public AccessItModifier NewModifier
    {
        get => _newModifier;
        set
        {
            if (_newModifier == value)
            {
                return;
            }

            _newModifier = value;
            RaisePropertyChanged(nameof(NewModifierCommand));
            RaisePropertyChanged(nameof(DeleteModifierCommand));
            RaisePropertyChanged();
        }
    }
    
    /// <summary>
    /// Can execute only while some AccessItModifier other than Invalid is not yet in Modifiers.
    /// OnModifiersChanged raises CanExecuteChanged so the button state follows the list.
    /// </summary>
    public IMvxCommand NewModifierCommand => _commands.Get(
        ExecuteModifierCommand, () => GetSelectableModifiers().Count > 0
    );

    /// <summary>
    /// Removes the entry from the list, then clears every left and right bit that maps to the same
    /// kind. For example, deleting Shift clears both the LShift and RShift bits, whichever of them
    /// were set.
    /// </summary>
    public ICommand DeleteModifierCommand => _commands.Get<EnumItem<AccessItModifier>>(
        modifier =>
        {
            Modifiers.Remove(modifier);

            var modifiers = _command.Modifiers;
            // ~ on a byte yields an int (bit 0x04 gives mask 0xFB plus high bits), so the cast
            // back to byte is needed. Both the left-hand and the right-hand bit of the modifier
            // are cleared.
            foreach (KeyboardEvent keyboardModifier in _keyboardModifiers)
            {
                // Left and right events map to the same kind, so both events of the deleted kind
                // match here.
                if (ModifierByteToModifierValue(keyboardModifier.Modifiers) == modifier.Value)
                {
                    modifiers &= (byte)~keyboardModifier.Modifiers;
                }
            }
            // The byte was changed as a local copy of a value type, so it has to be assigned back
            // to take effect on the command.
            _command.Modifiers = modifiers;

            OnModifiersChanged();
        }
    );

    #endregion


    #region ICommandParametersEditorViewModel implementation

    public CommandHandler Command => _command;

    public string PageTitleText
    {
        get => _pageTitleText;
        private set
        {
            if (string.Equals(_pageTitleText, value, StringComparison.Ordinal))
            {
                return;
            }

            _pageTitleText = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Passed to AccessItDelayTimeViewModel.Factory when the delay sub editor opens.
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
        }
    }

    /// <summary>
    /// The old value is captured before replacement so OnSubEditorViewModelChanged can tell which
    /// editor has just closed. IsSubEditorOpen is raised before that handler runs, and the handler
    /// may call Init.
    /// </summary>
    public IMvxViewModel SubEditorViewModel
    {
        get => _subEditorViewModel;
        set
        {
            if (Equals(_subEditorViewModel, value))
            {
                return;
            }

            object before = SubEditorViewModel;
            _subEditorViewModel = value;
            RaisePropertyChanged(nameof(IsSubEditorOpen));
            object after = SubEditorViewModel;
            OnSubEditorViewModelChanged(before, after);
            RaisePropertyChanged();
        }
    }

    #endregion

    #region Ilocalizable implementation

    /// <summary>
    /// Sets labels from Strings for the current culture, and looks up ParentTitle by the key passed
    /// to the constructor. KeyDisplayText is set only by Init, so a culture change does not update
    /// it until Init runs again.
    /// </summary>
    public void Localize()
    {
        PageTitleText = Strings.AccessItSendKeyboardKeyParametersTitle;
        ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
        KeyText = Strings.AccessItSendKeyboardKeyKeyLabel;
        AddModifierText = Strings.AccessItSendKeyboardKeyAddModifier;
        DeleteModifierText = Strings.GenericDelete;
        HoldText = Strings.AccessItSendKeyboardKeyHoldLabel;
        ModifiersText = Strings.AccessItSendKeyboardKeyModifiersLabel;
        DelayKeyText = Strings.AccessItSendKeyboardKeyDelayText;

        SubEditorViewModel?.TryLocalize();
    }

    #endregion
    
    #region Nested sub editors

    /// <summary>
    /// The string arguments are resource keys for the title and parent title. The key picker edits
    /// the command itself, and closing it triggers Init through OnSubEditorViewModelChanged. The
    /// delay editor binds this view model's DelayTime by name. Any other enum value opens nothing.
    /// </summary>
    public void ShowSubEditor(SendKeyboardKeyParametersSubEditor subEditor)
    {
        switch (subEditor)
        {
            case SendKeyboardKeyParametersSubEditor.KeyEditor:
                SubEditorViewModel = new SendKeyboardKeyKeyPickerViewModel(
                    "AccessItSendKeyboardKeyParametersSelectKeyTitle",
                    "AccessItSendKeyboardKeyParametersTitle",
                    OnEditedKeySelected,
                    _command
                );
                break;
            case SendKeyboardKeyParametersSubEditor.DelayTime:
                SubEditorViewModel = AccessItDelayTimeViewModel.Factory(
                    Editor,
                    this,
                    nameof(DelayTime),
                    "AccessItSendKeyboardKeyDelayText",
                    "AccessItSendKeyboardKeyParametersTitle",
                    OnDelayTimeUpdated
                );
                break;
        }
    }
    
    #endregion


    /// <summary>
    /// Clears the modifiers and key codes, then stores either text or modifiers plus key codes.
    /// IsKeyTextEditable still holds the state from the last Init, so when no key codes were
    /// present, text is appended: KeyText "ab" followed by "c" becomes "abc". A null KeyText simply
    /// becomes the new text.
    /// </summary>
    public void ProcessKeys(IAccessItKeySequence keySequence)
    {
        _command.Modifiers = 0;
        _command.KeyCodes = null;

        if (keySequence.TryGetText(out string keyText))
        {
            if (IsKeyTextEditable)
            {
                _command.KeyText += keyText;
            }
            else
            {
                _command.KeyText = keyText;
            }
        }
        else
        {
            // A non-text sequence replaces any text, so the command ends up holding either text or
            // key codes, not both.
            _command.KeyText = null;

            foreach (AccessItModifier modifier in keySequence.GetModifiers())
            {
                _command.Modifiers |= ModifierValueToModifierByte(modifier);
            }

            // Keeps the first key of each event. An event with no keys adds the element type's
            // default value.
            _command.KeyCodes = keySequence.GetKeys().Select(kevent => kevent.Keys.FirstOrDefault()).ToArray();
        }

        // Refreshes Modifiers, the editable state and the display from the values just written.
        Init();
    }



    /// <summary>
    /// Copies the command into view state in this order: hold flag, modifier list, modifier
    /// notifications, then key mode and key text. Call it after anything changes the command
    /// outside this view model's own setters.
    /// </summary>
    private void Init()
    {
        _initializing = true;
        HoldKey = _command.Hold;
        
        Modifiers.Clear();
        if (_command.Modifiers != 0)
        {
            foreach (KeyboardEvent modifier in _keyboardModifiers)
            {
                // HasFlag is true when all bits of this event's byte are set on the command.
                if (_command.Modifiers.HasFlag(modifier.Modifiers))
                {
                    Modifiers.Add(new EnumItem<AccessItModifier>(ModifierByteToModifierValue(modifier.Modifiers)));
                }
            }
        }

        OnModifiersChanged();
        
        // Text entry is allowed only when the command has no key codes; otherwise the key codes
        // are shown read-only.
        IsKeyTextEditable = _command.KeyCodes is null || _command.KeyCodes.Length == 0;
        // Cleared first, so text from an earlier state does not remain when the command now has
        // none.
        EditedKeyText = null;
        if (IsKeyTextEditable)
        {
            KeyDisplayText = Strings.AccessItSendKeyboardKeyParametersEnterKeyMsg;
            if (!string.IsNullOrEmpty(_command.KeyText))
            {
                EditedKeyText = _command.KeyText;
            }
        }
        else if (_command.KeyCodes is not null && _command.KeyCodes.Length != 0)
        {
            KeyDisplayText = GetTextForKeyCodes();
        }
        else
        {
            KeyDisplayText = Strings.AccessItSendKeyboardKeyParametersEnterKeyMsg;
        }

        _initializing = false;
    }

    /// <summary>
    /// Uses the registered provider when it can name the key codes. Otherwise it joins the raw
    /// codes with "+", each formatted with "n2". For example, codes 4 and 225 give "4.00+225.00" in
    /// a culture that uses a period as the decimal separator.
    /// </summary>
    private string GetTextForKeyCodes()
    {
        if (_accessItKeyCodeTextProvider is not null && _accessItKeyCodeTextProvider.TryGetTextForKeyCodes(_command.KeyCodes, out string text))
        {
            return text;
        }

        text = null;
        foreach (byte keyCode in _command.KeyCodes)
        {
            if (string.IsNullOrEmpty(text))
            {
                text = keyCode.ToString("n2");
            }
            else
            {
                text += $"+{keyCode:n2}";
            }
        }

        return text;
    }

    /// <summary>
    /// Offers every AccessItModifier except Invalid and the kinds already listed. The values are
    /// cast to Enum because EnumPickerViewModel takes that list.
    /// </summary>
    private List<Enum> GetSelectableModifiers()
    {
        List<Enum> selectableModifiers =
            Enum.GetValues(typeof(AccessItModifier))
                .Cast<AccessItModifier>()
                .Except([AccessItModifier.Invalid])
                .Except(Modifiers.Select(m => m.Value))
                .Cast<Enum>()
                .ToList();

        return selectableModifiers;
    }


    /// <summary>
    /// Does nothing when no modifier is left to add. NewModifier is reset to Invalid first, so a
    /// value left at Invalid is ignored by OnNewModifierSelected.
    /// </summary>
    private void ShowModifierPickerViewModel()
    {
        List<Enum> selectableModifiers = GetSelectableModifiers();
        if (selectableModifiers.Count == 0)
        {
            return;
        }

        NewModifier = AccessItModifier.Invalid;

        EnumPickerViewModel enumPickerViewModel = new EnumPickerViewModel(
            this,
            nameof(NewModifier),
            "AccessItSendKeyboardKeyParametersSelectModifierTitle",
            "AccessItSendKeyboardKeyParametersTitle",
            selectableModifiers
        )
        {
            ValueChangedAction = OnNewModifierSelected
        };

        SubEditorViewModel = enumPickerViewModel;
    }

    /// <summary>
    /// Call this after every change to Modifiers, so the add command's enabled state and
    /// HasModifiers stay current.
    /// </summary>
    private void OnModifiersChanged()
    {
        NewModifierCommand.RaiseCanExecuteChanged();
        RaisePropertyChanged(nameof(HasModifiers));
    }

    private AccessItModifier _newModifier;
    private IPageSetEditor _editor;
    private IMvxViewModel _subEditorViewModel;

    #region Private methods

    private void ExecuteModifierCommand()
    {
        ShowModifierPickerViewModel();
    }
    
    /// <summary>
    /// Closes the picker first, then ignores Invalid and kinds that are already listed. Otherwise
    /// it adds the kind to the list and sets its bit on the command.
    /// </summary>
    private void OnNewModifierSelected()
    {
        SubEditorViewModel = null;

        if (NewModifier == AccessItModifier.Invalid)
        {
            return;
        }

        if (Modifiers.Any(x => x.Value == NewModifier))
        {
            return;
        }

        Modifiers.Add(new EnumItem<AccessItModifier>(NewModifier));
        // Only the left variant's bit is set. For example, choosing Alt sets LAlt's bit.
        _command.Modifiers |= ModifierValueToModifierByte(NewModifier);
        OnModifiersChanged();
    }

    private void OnEditedKeySelected()
    {
        SubEditorViewModel = null;
    }

    private void OnDelayTimeUpdated()
    {
        SubEditorViewModel = null;
    }

    /// <summary>
    /// Reacts only when a sub editor closes. Only the key picker triggers Init, because it was
    /// handed the command and edits it directly; the other editors change it through this view
    /// model's properties.
    /// </summary>
    private void OnSubEditorViewModelChanged(object before, object after)
    {
        if (after is not null)
        {
            return;
        }

        if (before is SendKeyboardKeyKeyPickerViewModel)
        {
            Init();
        }
    }

    /// <summary>
    /// A left or right event's byte maps to the same kind. Any other byte, including a combination
    /// of several bits, maps to Invalid.
    /// </summary>
    private static AccessItModifier ModifierByteToModifierValue(byte modifier)
    {
        if (modifier == KeyboardEvent.LCtrl.Modifiers || modifier == KeyboardEvent.RCtrl.Modifiers)
        {
            return AccessItModifier.Ctrl;
        }

        if (modifier == KeyboardEvent.LShift.Modifiers || modifier == KeyboardEvent.RShift.Modifiers)
        {
            return AccessItModifier.Shift;
        }

        if (modifier == KeyboardEvent.LAlt.Modifiers || modifier == KeyboardEvent.RAlt.Modifiers)
        {
            return AccessItModifier.Alt;
        }

        if (modifier == KeyboardEvent.LGui.Modifiers || modifier == KeyboardEvent.RGui.Modifiers)
        {
            return AccessItModifier.Gui;
        }

        return AccessItModifier.Invalid;
    }

    /// <summary>
    /// Always returns the left variant's byte. Invalid or any other value returns 0, which adds
    /// nothing when OR-ed into the command's modifiers.
    /// </summary>
    private static byte ModifierValueToModifierByte(AccessItModifier value)
    {
        switch (value)
        {
            case AccessItModifier.Ctrl:
                return KeyboardEvent.LCtrl.Modifiers;
            case AccessItModifier.Shift:
                return KeyboardEvent.LShift.Modifiers;
            case AccessItModifier.Alt:
                return KeyboardEvent.LAlt.Modifiers;
            case AccessItModifier.Gui:
                return KeyboardEvent.LGui.Modifiers;
            default:
                return 0;
        }
    }

    #endregion
}
