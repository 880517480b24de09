/*
 * Runs a wizard that edits the First and Then buttons of a First/Then command, with one page per
 * button. The constructor prebuilds a page for each index below the integer value of the chosen
 * button, and FactoryNextPage makes the next page on demand. Page index i stands for the enum
 * value i + 1. Each page edits a DeepCopy of its button data. Edits reach the caller only through
 * the save callback. A page can call that callback itself, and it also runs when the wizard closes
 * with Ok.
 */
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using System;
using System.Collections.Generic;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    /// <summary>
    /// Wizard view model for editing the parameters of a First/Then command.
    /// </summary>
    public class FirstThenButtonEditorWizardViewModel : RandomAccessWizardViewModelBase
    {
        /// <summary>
        /// Source of every page's button data. The wizard never writes back into it; results leave
        /// only through _saveButtonData.
        /// </summary>
        private readonly FirstThen _firstThenCommand;
        private readonly ILanguageModel _languageModel;
        /// <summary>
        /// Receives the button kind and a deep copy of that button's edited data.
        /// </summary>
        private readonly Action<FirstThenParametersViewModel.FirstThenSubEditorType, BehaviorSupportButtonData> _saveButtonData;

        #region Construction

        /// <summary>Creates a new instance of the <see cref="FirstThenButtonEditorWizardViewModel"/> type.</summary>
        public FirstThenButtonEditorWizardViewModel(FirstThen firstThenCommand, FirstThenParametersViewModel.FirstThenSubEditorType buttonToEdit, 
                                                    ILanguageModel languageModel, Action<FirstThenParametersViewModel.FirstThenSubEditorType, BehaviorSupportButtonData> saveButtonData,
                                                    IPageSetEditor editor, Action<ModalResult> resultAction)
            : base(editor, resultAction)
        {
            _firstThenCommand = firstThenCommand;
            _languageModel = languageModel;
            _saveButtonData = saveButtonData;
            SaveEnabled = true;

            // GetInitialStack is a lazy iterator, so the pages are created only when Initialize
            // enumerates it. For example, a buttonToEdit with value 2 yields pages for indexes 0
            // and 1, mapped to values 1 and 2.
            Initialize(GetInitialStack(_firstThenCommand, buttonToEdit, _languageModel), null);

            Localize();
        }

        #endregion

        #region Methods

        /// <inheritdoc/>
        protected override WizardPageViewModelBase FactoryNextPage()
        {
            // The next page is the index after the current one. If that index has no matching enum
            // value, GetSubEditorTypeFromPageIndex throws, so asking for a page past the last
            // button fails.
            FirstThenParametersViewModel.FirstThenSubEditorType subEditorType = GetSubEditorTypeFromPageIndex(_navigationStack.CurrentIndex + 1);
            return FactoryButtonEditor(_firstThenCommand, subEditorType, _languageModel);
        }

        /// <inheritdoc/>
        protected override void OnClosing(ModalResult result)
        {
            // Ensure the data is saved before building the command return value.
            if (result == ModalResult.Ok)
            {
                // This runs before base.OnClosing so the shown page's edits reach the caller. Any
                // other result skips the save, and those edits are dropped.
                SaveCurrentPageData();
            }

            base.OnClosing(result);
        }

        /// <summary>
        /// Save some of the data from the current behavior support button editor page to the data it is editing.
        /// </summary>
        private void SaveCurrentPageData()
        {
            // The cast holds for pages built by FactoryButtonEditor; any other page type would
            // throw here.
            BehaviorSupportButtonEditorViewModel vm = (BehaviorSupportButtonEditorViewModel)CurrentPage.ViewModel;
            ContentEditorViewModel contentEditorViewModel = vm.ContentEditorViewModel;
            // The null-conditional checks skip stopping playback when there is no message or audio
            // cue view model.
            if (contentEditorViewModel.MessageViewModel?.Mode == TextOrSoundMode.Sound)
            {
                contentEditorViewModel.MessageViewModel.StopCommand.Execute();  // Ensure the message is stopped before saving.
            }

            if (contentEditorViewModel.AudioCueViewModel?.Mode == TextOrSoundMode.Sound)
            {
                contentEditorViewModel.AudioCueViewModel.StopCommand.Execute();  // Ensure the audio is stopped before saving.
            }

            BehaviorSupportButtonData data = vm.ButtonData;
            // The kind comes from the current index, so the data goes to the slot of the page
            // being shown.
            FirstThenParametersViewModel.FirstThenSubEditorType subEditorType = GetSubEditorTypeFromPageIndex(_navigationStack.CurrentIndex);
            // The callback gets a DeepCopy made with the command, not the page's own data object.
            _saveButtonData(subEditorType, data.DeepCopy(_firstThenCommand));
        }

        private IEnumerable<WizardPageViewModelBase> GetInitialStack(FirstThen firstThenCommand,
                                                                     FirstThenParametersViewModel.FirstThenSubEditorType buttonToEdit,
                                                                     ILanguageModel languageModel)
        {
            // For example, with a buttonToEdit whose value is 1, only index 0 is built.
            for (int buttonIndex = 0; buttonIndex < (int)buttonToEdit; buttonIndex++)
            {
                FirstThenParametersViewModel.FirstThenSubEditorType subEditorType = GetSubEditorTypeFromPageIndex(buttonIndex);

                yield return FactoryButtonEditor(firstThenCommand, subEditorType, languageModel);
            }
        }

        private BehaviorSupportButtonEditorViewModel FactoryButtonEditor(FirstThen firstThenCommand,
                                                                         FirstThenParametersViewModel.FirstThenSubEditorType buttonType,
                                                                         ILanguageModel languageModel)
        {
            switch (buttonType)
            {
                case FirstThenParametersViewModel.FirstThenSubEditorType.First:
                    // The two pages differ only in their data source, label string and final flag.
                    // Each one gets SaveCurrentPageData as its save callback.
                    return new BehaviorSupportButtonEditorViewModel(firstThenCommand.FirstButtonData.DeepCopy(firstThenCommand), "First", languageModel,
                                                                    SaveCurrentPageData, Editor, false);
                case FirstThenParametersViewModel.FirstThenSubEditorType.Then:
                    return new BehaviorSupportButtonEditorViewModel(firstThenCommand.ThenButtonData.DeepCopy(firstThenCommand), "Then", languageModel,
                                                                    SaveCurrentPageData, Editor, true);
                default:
                    // Any other enum value gets no page, and null is returned.
                    return null;
            }
        }

        /// <summary>
        /// Convert the wizard page definition index into a <see cref="FirstThenParametersViewModel.FirstThenSubEditorType"/>.
        /// </summary>
        /// <param name="index">The index to convert.</param>
        /// <returns>The index as a <see cref="FirstThenParametersViewModel.FirstThenSubEditorType"/> value.</returns>
        private static FirstThenParametersViewModel.FirstThenSubEditorType GetSubEditorTypeFromPageIndex(int index)
        {
            // The check is on index + 1 because page indexes start at 0 while the enum values are
            // looked up from 1.
            if (!Enum.IsDefined(typeof(FirstThenParametersViewModel.FirstThenSubEditorType), index + 1))
            {
                throw new IndexOutOfRangeException("Invalid subeditor index");
            }

            return (FirstThenParametersViewModel.FirstThenSubEditorType)(index + 1);
        }
        #endregion
    }
}
