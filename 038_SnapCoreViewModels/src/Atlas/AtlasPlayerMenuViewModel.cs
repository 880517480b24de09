/*
 * Backs a modal menu with Back, Library, Restart and Move buttons. Back, Library and Restart each
 * store their choice in MenuCommand and then close the dialog with Ok, so the code handling the
 * result can read MenuCommand to act. Move calls the supplied move action and leaves the dialog
 * open. Localize supplies the title and button labels. Accessibility navigation sees only the
 * buttons whose state is Active.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Snap.Core.Atlas;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.Atlas;

public class AtlasPlayerMenuViewModel : AccessibleDialogViewModelBase, ILocalizable, IDisposable
{
    private readonly Action _moveAction;

    public AtlasPlayerMenuViewModel(
        PageSetViewModel pageSetViewModel,
        Action<ModalResult> resultAction,
        Action moveAction,
        CultureInfo? localizationCulture = default)
        : base(pageSetViewModel.PageSet, resultAction, localizationCulture)
    {
        PageSetViewModel = pageSetViewModel;

        var pageSet = pageSetViewModel.PageSet;

        _moveAction = moveAction;

        var resourceService = CoreIoc.Provider.Resolve<IResourceService>();

        // For right-to-left cultures the back button shows the next-arrow image, because the
        // direction of going back is reversed.
        BackButtonViewModel = new()
        {
            PageSet = pageSet,
            Image = LocalizationCulture.TextInfo.IsRightToLeft
                ? resourceService.GetImage("next_arrow_dark.emf")
                : resourceService.GetImage("back_arrow_dark.emf"),
            AudioCueLanguage = LocalizationCulture.Name,
            WillChangeScreen = true,
            SingleTappedCommand = new(() =>
            {
                // MenuCommand is set before Close so the choice is already recorded when the
                // dialog closes.
                MenuCommand = AtlasPlayerMenuCommand.Back;
                Close(ModalResult.Ok);
            }, () => true)
        };

        LibraryButtonViewModel = new()
        {
            PageSet = pageSet,
            Image = resourceService.GetImage("bookshelf.emf"),
            AudioCueLanguage = LocalizationCulture.Name,
            WillChangeScreen = true,
            SingleTappedCommand = new(() =>
            {
                MenuCommand = AtlasPlayerMenuCommand.Library;
                Close(ModalResult.Ok);
            }, () => true)
        };

        // Restart swaps between the undo and redo images by text direction, the same way the back
        // arrow does.
        RestartButtonViewModel = new()
        {
            PageSet = pageSet,
            Image = LocalizationCulture.TextInfo.IsRightToLeft
                ? resourceService.GetImage("undo.emf")
                : resourceService.GetImage("redo.emf"),
            AudioCueLanguage = LocalizationCulture.Name,
            WillChangeScreen = true,
            SingleTappedCommand = new(() =>
            {
                MenuCommand = AtlasPlayerMenuCommand.Restart;
                Close(ModalResult.Ok);
            }, () => true)
        };

        MoveButtonViewModel = new()
        {
            PageSet = pageSet,
            Image = resourceService.GetImage("move.emf"),
            AudioCueLanguage = LocalizationCulture.Name,
            WillChangeScreen = true,
            SingleTappedCommand = new(() =>
            {
                // Move neither closes the dialog nor changes MenuCommand, and the null-conditional
                // call tolerates a null move action.
                _moveAction?.Invoke();
            }, () => true)
        };

        // Must come last because it writes labels into the four button view models created above.
        Localize();
    }

    public PageSetViewModel PageSetViewModel { get; }

    private AtlasPlayerMenuCommand menuCommand;
    public AtlasPlayerMenuCommand MenuCommand { get => menuCommand; private set => SetProperty(ref menuCommand, value); }

    private string title;
    public string Title { get => title; private set => SetProperty(ref title, value); }

    public AccessibilitySelectableViewModel BackButtonViewModel { get; }
    public AccessibilitySelectableViewModel LibraryButtonViewModel { get; }
    public AccessibilitySelectableViewModel RestartButtonViewModel { get; }
    public AccessibilitySelectableViewModel MoveButtonViewModel { get; }

    public void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Looks up the title and all four labels in LocalizationCulture, and each call rewrites all
    /// five strings.
    /// </summary>
    public void Localize()
    {
        Title = Localizer.Instance.Localize("BoardmakerActivityMenuTitle", LocalizationCulture);

        BackButtonViewModel.Label = Localizer.Instance.Localize("BackTitle", LocalizationCulture);
        LibraryButtonViewModel.Label = Localizer.Instance.Localize("LibraryTitle", LocalizationCulture);
        RestartButtonViewModel.Label = Localizer.Instance.Localize("Restart", LocalizationCulture);
        MoveButtonViewModel.Label = Localizer.Instance.Localize("MoveTitle", LocalizationCulture);
    }

    /// <summary>
    /// Appends after the base items in the fixed order Back, Library, Restart, Move, skipping any
    /// button that isn't Active.
    /// </summary>
    public override void BuildAccessibilityModel(List<Briteza.Access.IAccessibilityItem> model, bool grouped)
    {
        base.BuildAccessibilityModel(model, grouped);

        if (BackButtonViewModel?.AccessibilityState == Briteza.Access.AccessibilityState.Active)
            model.Add(BackButtonViewModel);

        if (LibraryButtonViewModel?.AccessibilityState == Briteza.Access.AccessibilityState.Active)
            model.Add(LibraryButtonViewModel);

        if (RestartButtonViewModel?.AccessibilityState == Briteza.Access.AccessibilityState.Active)
            model.Add(RestartButtonViewModel);

        if (MoveButtonViewModel?.AccessibilityState == Briteza.Access.AccessibilityState.Active)
            model.Add(MoveButtonViewModel);
    }

    /// <summary>
    /// An empty virtual hook that Dispose() calls with true before suppressing finalization.
    /// </summary>
    protected virtual void Dispose(bool disposing) { }
}
