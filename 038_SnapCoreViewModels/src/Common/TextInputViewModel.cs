/*
 * Edits a string property through the DeveloperPropertyValue buffer. Typing into the buffer leaves
 * Value untouched until SaveCommand runs SaveValue, which copies the buffer into Value and
 * rebuilds the SavedValueText caption. The caption is built once in the constructor from the
 * base's initial Value and afterwards only on save, so other changes to Value do not update it.
 */
using System;
using Snap.Core.DataModel;
using Snap.Core.ViewModels.Editor;

namespace Snap.Core.ViewModels.Common;

public class TextInputViewModel : LocalizablePropertyViewModel<string>, IEditorViewModel
{
    private string _developerPropertyValue;
    private string _savedValueText;
    private IPageSetEditor _editor;

    public string DeveloperPropertyValue
    {
        get => _developerPropertyValue;
        set
        {
            if (string.Equals(_developerPropertyValue, value, StringComparison.Ordinal))
                return;
            
            _developerPropertyValue = value;
            RaisePropertyChanged(() => DeveloperPropertyValue);
        }
    }

    public string SavedValueText
    {
        get => _savedValueText;
        private set
        {
            if (string.Equals(_savedValueText, value, StringComparison.Ordinal))
                return;
            
            _savedValueText = value;
            RaisePropertyChanged(() => SavedValueText);
        }
    }

    public MvvmCross.Commands.MvxCommand SaveCommand { get; }

    public IPageSetEditor Editor
    {
        get => _editor;
        set
        {
            if (Equals(_editor, value))
                return;
            
            _editor = value;
            RaisePropertyChanged(() => Editor);
        }
    }
    
    public TextInputViewModel(object ownerInstance, string propertyName,
        string titleKey, string parentTitleKey) : base(ownerInstance, propertyName,
        titleKey, parentTitleKey)
    {
        UpdateSavedValueText();

        SaveCommand = new MvvmCross.Commands.MvxCommand(SaveValue);
    }

    public void SaveValue()
    {
        // The buffer is assigned even when it is null or has not changed since the last save.
        Value = DeveloperPropertyValue;
        UpdateSavedValueText();
    }

    private void UpdateSavedValueText()
    {
        // A null Value shows as "Saved Value: N/A".
        SavedValueText = $"Saved Value: {Value ?? "N/A"}";
    }
}
