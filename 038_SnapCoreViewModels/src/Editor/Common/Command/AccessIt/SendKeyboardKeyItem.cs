using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using PropertyChanged;
using Briteza.AccessIt;

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt;

public class SendKeyboardKeyItem : INotifyPropertyChanged
{
    private bool _isSelected;

    private KeyboardEvent _keyEvent;

    private string _keyText;

    public SendKeyboardKeyItem(SendKeyboardKeyKeyPickerViewModel viewmodel)
    {
        ParentViewModel = viewmodel;
    }

    /// <summary>
    /// Whether this item is selected
    /// </summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value)
            {
                return;
            }

            _isSelected = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
        }
    }

    /// <summary>
    /// The key event to produce, this will be <c> null </c> for the custom text key item
    /// </summary>
    public KeyboardEvent KeyEvent
    {
        get => _keyEvent;
        set
        {
            if (Equals(_keyEvent, value))
            {
                return;
            }

            _keyEvent = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(KeyEvent)));
        }
    }

    /// <summary>
    /// The text representation of the key code
    /// </summary>
    public string KeyText
    {
        get => _keyText;
        set
        {
            if (string.Equals(_keyText, value, StringComparison.Ordinal))
            {
                return;
            }

            _keyText = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(KeyText)));
        }
    }

    /// <summary>
    /// The parent view model
    /// </summary>
    public SendKeyboardKeyKeyPickerViewModel ParentViewModel { get; }

    [GeneratedCode("PropertyChanged.Fody", "4.1.0.0")][field: NonSerialized]
    public event PropertyChangedEventHandler? PropertyChanged;

    [GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
    [DebuggerNonUserCode]
    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        PropertyChangedEventHandler? handler = PropertyChanged;
        handler?.Invoke(this, eventArgs);
    }
}
