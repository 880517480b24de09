/*
 * Edits the buttons of a mini schedule command as a wizard with one page per button, where page
 * index i edits the sub-editor type whose value is i + 1. The constructor builds pages up to and
 * including the requested button, and FactoryNextPage builds later pages on demand. Each page
 * works on a deep copy of its button data, so the command itself is untouched until the save
 * callback receives the page type with a dehydrated copy. Saving happens when the wizard closes
 * with Ok and also whenever a page calls its save action.
 */
using System;
using System.Collections.Generic;
using Briteza.LanguageModel.Core;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class MiniScheduleButtonEditorWizardViewModel : RandomAccessWizardViewModelBase
    {
        private readonly ILanguageModel _languageModel;
        private readonly Action<MiniScheduleParametersViewModel.MiniScheduleSubEditorType, BehaviorSupportButtonData> _saveButtonData;
        private readonly MiniSchedule _miniScheduleCommand;

        public MiniScheduleButtonEditorWizardViewModel(MiniSchedule miniScheduleCommand, MiniScheduleParametersViewModel.MiniScheduleSubEditorType buttonToEdit, ILanguageModel languageModel, Action<MiniScheduleParametersViewModel.MiniScheduleSubEditorType, BehaviorSupportButtonData> saveButtonData, IPageSetEditor editor, Action<ModalResult> resultAction)
            : base(editor, resultAction)
        {
            _miniScheduleCommand = miniScheduleCommand;
            _languageModel = languageModel;
            _saveButtonData = saveButtonData;            
            // Saving is always allowed from any page.
            SaveEnabled = true;

            Initialize(GetInitialStack(_miniScheduleCommand, buttonToEdit, _languageModel));
            Localize();
        }
        
        protected override WizardPageViewModelBase FactoryNextPage()
        {
            // The next page's type comes from the index after the current one; moving past the
            // last defined type throws in GetSubEditorTypeFromPageIndex.
            MiniScheduleParametersViewModel.MiniScheduleSubEditorType nextPageType = GetSubEditorTypeFromPageIndex(_navigationStack.CurrentIndex + 1);
            WizardPageViewModelBase nextPage = FactoryButtonEditor(_miniScheduleCommand, nextPageType, _languageModel);
            return nextPage;
        }

        /// <summary>
        /// Only an Ok close saves the current page, and the save runs before the base class closes
        /// the wizard.
        /// </summary>
        protected override void OnClosing(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                SaveCurrentPageData();
            }

            base.OnClosing(result);
        }

        /// <summary>
        /// Assumes the current page is a button editor; any message or audio cue in sound mode is
        /// stopped before the data is handed back. The page type comes from the current index, so
        /// the caller knows which button to replace.
        /// </summary>
        private void SaveCurrentPageData()
        {
            // When the view model for each button gets its button data, it "hydrates" it with the existing command.
            // Here we dehydrate it before saving so we don't end up with the entire mini schedule itself inside the mini schedule
            BehaviorSupportButtonEditorViewModel currentPageViewModel = (BehaviorSupportButtonEditorViewModel) CurrentPage.ViewModel;

            // stop the audio
            ContentEditorViewModel contentEditorViewModel = currentPageViewModel.ContentEditorViewModel;

            if (contentEditorViewModel.MessageViewModel?.Mode == TextOrSoundMode.Sound)
            {
                contentEditorViewModel.MessageViewModel.StopCommand.Execute();
            }

            if (contentEditorViewModel.AudioCueViewModel?.Mode == TextOrSoundMode.Sound)
            {
                contentEditorViewModel.AudioCueViewModel.StopCommand.Execute();
            }

            BehaviorSupportButtonData behaviorSupportButtonData = currentPageViewModel.ButtonData;
            MiniScheduleParametersViewModel.MiniScheduleSubEditorType pageType = GetSubEditorTypeFromPageIndex(_navigationStack.CurrentIndex);
            _saveButtonData(pageType, behaviorSupportButtonData.DeepCopy(_miniScheduleCommand));
        }

        private IEnumerable<WizardPageViewModelBase> GetInitialStack(MiniSchedule firstThenCommand, MiniScheduleParametersViewModel.MiniScheduleSubEditorType buttonToEdit, ILanguageModel languageModel)
        {
            // With a requested type of value 3, this yields pages for indices 0, 1 and 2, that is
            // types 1, 2 and 3, so the wizard starts with the requested button's page as the last
            // one built.
            for (int buttonIndex = 0; buttonIndex < (int)buttonToEdit; buttonIndex++)
            {
                MiniScheduleParametersViewModel.MiniScheduleSubEditorType pageType = GetSubEditorTypeFromPageIndex(buttonIndex);
                yield return FactoryButtonEditor(firstThenCommand, pageType, languageModel);
            }
        }

        /// <summary>
        /// Each page gets a deep copy of the matching button's data, and only the Last page passes
        /// true as the final argument. Any type not handled here yields null.
        /// </summary>
        private BehaviorSupportButtonEditorViewModel FactoryButtonEditor(MiniSchedule miniScheduleCommand, MiniScheduleParametersViewModel.MiniScheduleSubEditorType buttonType, ILanguageModel languageModel)
        {
            switch (buttonType)
            {
                case MiniScheduleParametersViewModel.MiniScheduleSubEditorType.First:
                    return new BehaviorSupportButtonEditorViewModel(miniScheduleCommand.FirstButtonData.DeepCopy(miniScheduleCommand), "First", languageModel, () => SaveCurrentPageData(), Editor, false);
                case MiniScheduleParametersViewModel.MiniScheduleSubEditorType.Next:
                    return new BehaviorSupportButtonEditorViewModel(miniScheduleCommand.NextButtonData.DeepCopy(miniScheduleCommand), "Next", languageModel, () => SaveCurrentPageData(), Editor, false);
                case MiniScheduleParametersViewModel.MiniScheduleSubEditorType.Then:
                    return new BehaviorSupportButtonEditorViewModel(miniScheduleCommand.ThenButtonData.DeepCopy(miniScheduleCommand), "Then", languageModel, () => SaveCurrentPageData(), Editor, false);
                case MiniScheduleParametersViewModel.MiniScheduleSubEditorType.Last:
                    return new BehaviorSupportButtonEditorViewModel(miniScheduleCommand.LastButtonData.DeepCopy(miniScheduleCommand), "Last", languageModel, () => SaveCurrentPageData(), Editor, true);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Index 0 maps to the type with value 1, index 1 to value 2, and so on; an index whose
        /// value + 1 is not a defined type throws IndexOutOfRangeException.
        /// </summary>
        private static MiniScheduleParametersViewModel.MiniScheduleSubEditorType GetSubEditorTypeFromPageIndex(int index)
        {
            if (!Enum.IsDefined(typeof (MiniScheduleParametersViewModel.MiniScheduleSubEditorType), index + 1))
            {
                throw new IndexOutOfRangeException("Invalid subeditor index");
            }
            return (MiniScheduleParametersViewModel.MiniScheduleSubEditorType) (index + 1);
        }
    }
}
