/*
 * Turns an empty ghost cell on a page into a message-bar button. A single tap opens a
 * MessageBarButtonChooserViewModel. When that closes with Ok and a choice, the page is first
 * searched for a button outside row 0 whose command sequence already holds the choice's command
 * type. A found button is made visible, moved into this cell by a swap and selected, all in one
 * batch edit operation. Otherwise a new button is built from the ChoiceData table, styled like an
 * existing page button and added to the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Commands;
using Snap.Core.Commands.MessageWindow;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using static Snap.Core.ViewModels.Content.MessageBarButtonChooserViewModel;
using Button = Snap.Core.EntityModel.Button;

namespace Snap.Core.ViewModels.Content;

public class MessageBarGhostButtonViewModel : GhostButtonViewModelBase
{
    /// <summary>
    /// Recipe for a new button per choice: fixed label, locale key for the displayed label, LTR and
    /// RTL library image ids and symbol files, active content type and command type. Entries with
    /// empty text and null symbols get only their active content type and command. CopyTo has no
    /// RTL symbol, so it keeps its LTR image on every page.
    /// </summary>
    private static readonly Dictionary<Choice, (string buttonText, string localeKey, int imageIdLtr, string librarySymbolLtr, int imageIdRtl, string librarySymbolRtl,
        ActiveContentType activeContentType, Type commandType)> ChoiceData = new()
        {
            {
                Choice.Speak,
                ("Speak", "SpeakMessageBarButtonLabel",
                    0,
                    null,
                    0,
                    null,
                    ActiveContentType.None,
                    typeof(SpeakMessageWindow))
            },
            {
                Choice.Clear,
                ("Clear", "ClearMessageBarButtonLabel",
                    43555,
                    "ClearAll_Light.emf",
                    190001,
                    "ClearAll_Light_rtl.emf",
                    ActiveContentType.None,
                    typeof(ClearMessageWindow))
            },
            {
                Choice.Delete,
                ("Delete", "DeleteMessageBarButtonLabel",
                    43558,
                    "DeleteWord_Light.emf",
                    190004,
                    "DeleteWord_Light_rtl.emf",
                    ActiveContentType.None,
                    typeof(DeleteText))
            },
            {
                Choice.ToggleChat,
                ("", "",
                    0,
                    null,
                    0,
                    null,
                    ActiveContentType.ChatMode,
                    typeof(ToggleChatMode))
            },
            {
                Choice.CopyTo,
                ("CopyTo", "CopyToButton",
                    43778,
                    "copy_mw_to_button.emf",
                    0, null,
                    ActiveContentType.None,
                    typeof(CopyMessageWindowToButton))
            },
            {
                Choice.Share,
                ("Share", "ShareMessageBarButtonLabel",
                    43562,
                    "Share_Light.emf",
                    190072,
                    "Share_Light_rtl.emf",
                    ActiveContentType.None,
                    typeof(Share))
            },
            {
                Choice.Undo,
                ("", "",
                    0,
                    null,
                    0,
                    null,
                    ActiveContentType.MessageWindowUndoState,
                    typeof(UndoMessageWindow))
            },
            {
                Choice.Redo,
                ("", "",
                    0,
                    null,
                    0,
                    null,
                    ActiveContentType.MessageWindowRedoState,
                    typeof(RedoMessageWindow))
            },
            {
                Choice.PauseAccessMethod,
                ("", "",
                    0,
                    null,
                    0,
                    null,
                    ActiveContentType.AccessMethodPauseState,
                    typeof(PauseAccessMethod))
            },
            {
                Choice.ToggleVocabularyPlanner,
                ("", "",
                    0,
                    null,
                    0,
                    null,
                    ActiveContentType.VocabularyPlannerState,
                    typeof(ToggleVocabularyPlanner))
            },
        };

    /// <summary>
    /// Resolved when the view model is constructed; it supplies the image data for library symbols.
    /// </summary>
    private readonly IResourceService _resourceService = CoreIoc.Provider.Resolve<IResourceService>();

    /// <summary>
    /// Non-null while a chooser is open, which stops a second tap from opening another.
    /// </summary>
    private MessageBarButtonChooserViewModel _messageBarButtonChooserViewModel;

    public MessageBarGhostButtonViewModel(GridElementViewModel parent, GhostButton model): base(parent, model)
    {
    }

    public MessageBarButtonChooserViewModel MessageBarButtonChooserViewModel
    {
        get => _messageBarButtonChooserViewModel;
        private set
        {
            if (Equals(_messageBarButtonChooserViewModel, value))
                return;
            _messageBarButtonChooserViewModel = value;
            RaisePropertyChanged(() => MessageBarButtonChooserViewModel);
        }
    }

    protected override void OnSingleTap()
    {
        if (MessageBarButtonChooserViewModel == null)
        {
            MessageBarButtonChooserViewModel = new MessageBarButtonChooserViewModel(PageSet, OnMessageBarButtonChooserClosed);
        }
    }

    /// <summary>
    /// The choice is read before the property is cleared, because clearing drops the only reference
    /// to the chooser; a Cancel result or a missing chooser ends here with no page change.
    /// </summary>
    private void OnMessageBarButtonChooserClosed(ModalResult modalResult)
    {
        var choice = MessageBarButtonChooserViewModel?.ButtonChoice;
        MessageBarButtonChooserViewModel = null;

        if (modalResult != ModalResult.Ok || !choice.HasValue)
        {
            return;
        }

        // Button to add.
        Button button = FindExistingButtonForChoice(choice.Value, out ElementPlacement elementPlacement)
                        ?? FactoryButtonForChoice(choice.Value);

        // This branch depends on the placement, not the button: FindExistingButtonForChoice leaves
        // the placement null exactly when it finds no match.
        if (elementPlacement == null)
        {
            // No existing button: copy the colors and layout of another button on the page.
            ElementPlacement buttonExample = Page.CurrentLayout.ElementPlacements.FirstOrDefault(ep => ep.Element.ElementType == ElementType.Button);
            if (buttonExample != null && buttonExample.Element.TryGetAs(out Button buttonExampleElem))
            {
                button.ForegroundColor = buttonExampleElem.ForegroundColor;
                button.BackgroundColor = buttonExampleElem.BackgroundColor;
                button.SmartSymLayout = buttonExampleElem.SmartSymLayout;
            }
            else
            {
                // Fallback when there is no usable example; SmartSymLayout keeps whatever
                // FactoryBlankButton gave it.
                button.ForegroundColor = BritezaColors.White;
                button.BackgroundColor = BritezaColors.Pebble;
            }

            AddButtonToPage(button);
        }
        else
        {
            // An existing button with this command was found: make it visible, move it to this
            // position and select it.

            GridPosition containerGridPosition = elementPlacement.GridPosition;
            // Target cursor: this ghost button's own cell, one unit in size, with Swap insertion
            // so the found button exchanges places with what occupies this cell.
            GridCursorPosition gridCursorPosition = new GridCursorPosition
            {
                GridPosition = GridPosition,
                GridSpan = GridSpan.Unit,
                GridInsertionType = GridInsertionType.Swap
            };

            // The layout may adjust the proposed cursor and returns a factory for the move; an
            // Invalid insertion type means the move cannot happen, so the method returns without
            // any edit.
            gridCursorPosition = PageLayout.ProposeRepositionOperation(containerGridPosition, gridCursorPosition,
                "MoveButtonOperationDescription", out var moveFactory);

            if (gridCursorPosition.GridInsertionType == GridInsertionType.Invalid)
            {
                return;
            }

            var buttonVisibilityOperation = PageLayout.FactoryElementPlacementVisibilityOperation(elementPlacement, true, "ButtonVisibilityChangeDescription");
            var moveOperation = moveFactory();
            // Created before the batch runs, so it records whether the placement is selected right
            // now and flips from that state.
            var toggleSelectionOperation = new ToggleSelectionEditOperation(PageSet.Editor, elementPlacement);

            // Visibility, move and selection run in this order as one batch operation, which is
            // added to the page set's editing context.
            var operation = Page.FactoryBatchEditOperation(
                new[] { buttonVisibilityOperation, moveOperation, toggleSelectionOperation }.ToList(),
                "AddButtonOperationDescription");
            PageSet.Editor.EditingContext.AddOperation(operation, Page, true);
        }
    }

    private Button FindExistingButtonForChoice(Choice choice, out ElementPlacement elementPlacement)
    {
        // Candidates are Button placements outside row 0.
        var existingCandidates = Page.CurrentLayout.ElementPlacements
            .Where(ep => ep.GridPosition.Row != 0 && ep.Element.ElementType == ElementType.Button);

        var data = ChoiceData[choice];
        // Matching uses the exact runtime type of each command, so a subclass of the command type
        // does not count; the first candidate in placement order wins, and null means no match.
        elementPlacement = existingCandidates.FirstOrDefault(ep => ep.GetButton().CommandSequence.Commands.Any(command => command.GetType() == data.commandType));
        return elementPlacement?.GetButton();
    }

    private Button FactoryButtonForChoice(Choice choice)
    {
        // Choice.None has no entry and would make this lookup throw; it never reaches here because
        // the chooser records None only together with Cancel, which returns early.
        var data = ChoiceData[choice];

        var button = FactoryBlankButton();
        button.Label = data.buttonText;

        button.ActiveContentType = data.activeContentType;

        // The LTR image is used unless the page's culture is right-to-left and an RTL symbol
        // exists. For example, Share on a right-to-left page gets its RTL image, while CopyTo
        // there keeps its LTR one because its RTL symbol is null. Entries without an LTR symbol
        // get no library image.
        if (data.librarySymbolLtr != null)
        {
            if (!Page.LanguageModel.CultureInfo.TextInfo.IsRightToLeft || data.librarySymbolRtl == null)
            {
                button.Image = SymbolLibrary.FactoryLibrarySymbolImage(data.imageIdLtr,
                    () => _resourceService.GetImage(data.librarySymbolLtr).Data);
            }
            else
            {
                if (Page.LanguageModel.CultureInfo.TextInfo.IsRightToLeft)
                {
                    button.Image = SymbolLibrary.FactoryLibrarySymbolImage(data.imageIdRtl,
                        () => _resourceService.GetImage(data.librarySymbolRtl).Data);
                }
            }
        }

        if (data.commandType != null)
        {
            // The command is created through its parameterless constructor; the cast requires the
            // type to derive from CommandHandler, otherwise it throws InvalidCastException.
            button.CommandSequence.Commands.Add((CommandHandler)Activator.CreateInstance(data.commandType));
        }

        // For choices with a locale key, CurrentLabel gets the text localized for the page's
        // culture while Label keeps the fixed table text; for example, Clear keeps the Label
        // "Clear" and gets ClearMessageBarButtonLabel localized as CurrentLabel.
        if (!string.IsNullOrEmpty(data.localeKey))
        {
            button.CurrentLabel = Localizer.Instance.Localize(data.localeKey, Page.LanguageModel.CultureInfo);
        }

        return button;
    }

    /// <summary>
    /// Edit operation that flips the selection state of one placement: each ExecuteAndInvert
    /// selects it if it was unselected and deselects it otherwise, so running it twice restores the
    /// original selection.
    /// </summary>
    private class ToggleSelectionEditOperation : IEditOperation
    {
        private readonly IPageSetEditor _editor;
        private readonly ElementPlacement _elementPlacement;
        private bool _selected;

        public ToggleSelectionEditOperation(IPageSetEditor editor, ElementPlacement elementPlacement)
        {
            _editor = editor;
            _elementPlacement = elementPlacement;
            _selected = _editor.Selection.Contains(elementPlacement);
        }

        public string DescriptionKey => "";

        /// <summary>
        /// It never merges with another operation, so it stays a separate step inside the batch.
        /// </summary>
        public bool TryCombine(IEditOperation op, bool simulate = false)
        {
            return false;
        }

        public void ExecuteAndInvert()
        {
            if (!_selected)
            {
                _editor.Select(_elementPlacement);
            }
            else
            {
                _editor.Deselect(_elementPlacement);
            }

            _selected = !_selected;
        }

        /// <summary>
        /// Selection changes write nothing when persisted.
        /// </summary>
        public void Persist()
        {
        }
    }
}
