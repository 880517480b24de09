/*
 * Two kinds of entries for the grid size picker. One is a selectable size whose command reports
 * the item itself to a callback. The other is a toggle whose command only runs a given action.
 * Both expose a title and a select command, so one list can hold them together.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public class NewUserWizardGridSizePickerItem : INewUserWizardGridSizePickerItem, INotifyPropertyChanged
{
    public NewUserWizardGridSizePickerItem(GridDimensionInfo gridDimension, Action<NewUserWizardGridSizePickerItem> onSelected)
    {
        GridDimensionInfo = gridDimension;
        // The lambda passes this item, so a single shared handler learns which entry was chosen.
        SelectCommand = new MvxCommand(() => onSelected(this));
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public GridDimensionInfo GridDimensionInfo { get; }

    public bool IsSelected { get; set; }

    public IMvxCommand SelectCommand { get; }

    public string Title => GridDimensionInfo.Name;
}

public class NewUserWizardShowGridSizesToggleItem : INewUserWizardGridSizePickerItem
{
    public NewUserWizardShowGridSizesToggleItem(string text, Action onSelected)
    {
        SelectCommand = new MvxCommand(onSelected);
        Title = text;
    }

    public IMvxCommand SelectCommand { get; }

    public string Title { get; }
}
