/*
 * Wizard page where the new user picks a grid size. It owns a picker view model, which it gives
 * itself and the name of its SelectedGridDimension property. It reloads the picker's options when
 * the page set changes. Next is enabled only while a size is chosen, and every change is reported
 * to the parent through a callback.
 */
using System;
using MvvmCross.Commands;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public sealed class NewUserWizardGridSizeViewModel : NewUserWizardPageViewModelBase
{
    private readonly Action _onSelectionChanged;
    private NewUserWizardGridSizePickerItem _selectedGridDimension;

    public NewUserWizardGridSizeViewModel(
        NewUserWizardViewModel parentWizard,
        Action onSelectionChanged,
        Services.Impl.PageSetInfo pageSet)
        : base(
            parentWizard,
            "UserGridSizePrompt3")
    {
        _onSelectionChanged = onSelectionChanged;
        GridSizePickerViewModel = new NewUserWizardGridSizePickerViewModel(this, nameof(SelectedGridDimension), pageSet);
        Localize();
    }

    public override NewUserWizardPageType PageType => NewUserWizardPageType.GridSize;

    public string InstructionText { get; private set; }

    public NewUserWizardGridSizePickerViewModel GridSizePickerViewModel { get; }

    public NewUserWizardGridSizePickerItem SelectedGridDimension
    {
        get => _selectedGridDimension;
        set
        {
            if (Equals(_selectedGridDimension, value))
            {
                return;
            }

            // The order of these steps keeps the flag on the current item only: the old item is
            // unflagged before the swap and the new one is flagged after it. Assigning the same
            // item returns early, so the callback runs only on a real change. Assigning null
            // clears the flag and disables Next.
            if (_selectedGridDimension != null)
            {
                _selectedGridDimension.IsSelected = false;
            }

            _selectedGridDimension = value;
            RaisePropertyChanged();

            if (_selectedGridDimension != null)
            {
                _selectedGridDimension.IsSelected = true;
            }

            NextEnabled = _selectedGridDimension != null;

            _onSelectionChanged?.Invoke();
        }
    }

    public void OnPageSetChanged(Services.Impl.PageSetInfo pageSet)
    {
        GridSizePickerViewModel.UpdateGridDimensionOptions(pageSet);
    }

    public override void Localize()
    {
        base.Localize();
        InstructionText = Locale.Strings.NewUserGridSizeInstructions;
    }
}
