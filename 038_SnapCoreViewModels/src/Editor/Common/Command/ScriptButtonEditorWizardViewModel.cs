using System;
using System.Collections.Generic;
using Briteza.LanguageModel.Core;
using Snap.Core.Common;
using Snap.Core.Commands;
using Snap.Core.ViewModels.Common;
using Snap.Core.DataModel;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
	public class ScriptButtonEditorWizardViewModel: RandomAccessWizardViewModelBase
	{
		private readonly Snap.Core.Commands.Script _scriptCommand;
		private readonly ILanguageModel _languageModel;
		/// <summary>
		/// Receives the line index and a copy of the edited data; the caller decides where to store
		/// it.
		/// </summary>
		private readonly Action<int, BehaviorSupportButtonData> _saveButtonData;

		public ScriptButtonEditorWizardViewModel(Snap.Core.Commands.Script scriptCommand, int buttonIndex, ILanguageModel languageModel, Action<int, BehaviorSupportButtonData> saveButtonData, IPageSetEditor editor, Action<ModalResult> resultAction) : base(
			editor, resultAction)
		{
			_scriptCommand = scriptCommand;
			_languageModel = languageModel;
			_saveButtonData = saveButtonData;
			SaveEnabled = true;
			// GetInitialStack uses yield, so the pages are created only when Initialize enumerates
			// them.
			var initialStack = GetInitialStack(_scriptCommand, buttonIndex, _languageModel);
			Initialize(initialStack, null);

			Localize();
		}
		
		protected override WizardPageViewModelBase FactoryNextPage()
		{
			// The next page edits the line after the current one; if no such line exists yet, the
			// page starts with blank data.
			return FactoryButtonEditor(_scriptCommand, _navigationStack.CurrentIndex + 1, _languageModel);
		}

		#region OVERRIDES

		protected override void OnClosing(ModalResult result)
		{
			// Only Ok writes the current page back; other results close without calling the save
			// callback.
			if (result == ModalResult.Ok)
			{
				SaveCurrentPageData();
			}
			base.OnClosing(result);
		}
		#endregion

		private void SaveCurrentPageData()
		{
			// The cast holds because every page comes from FactoryButtonEditor.
			var editor = (BehaviorSupportButtonEditorViewModel) CurrentPage.ViewModel;
			var contentEditor = editor.ContentEditorViewModel;

			// Stops any sound that is playing in the message or audio cue before saving.
			if (contentEditor.MessageViewModel?.Mode == TextOrSoundMode.Sound)
				contentEditor.MessageViewModel.StopCommand.Execute();

			if (contentEditor.AudioCueViewModel?.Mode == TextOrSoundMode.Sound)
				contentEditor.AudioCueViewModel.StopCommand.Execute();

			var buttonData = editor.ButtonData;
			// The current page index is used as the line index, and a deep copy is passed so later
			// edits on the page don't change what was saved.
			_saveButtonData.Invoke(_navigationStack.CurrentIndex, buttonData.DeepCopy(_scriptCommand));
		}

		private IEnumerable<WizardPageViewModelBase> GetInitialStack(Snap.Core.Commands.Script scriptCommand, int startButtonIndex,
			ILanguageModel languageModel)
		{
			for (var buttonIndex = 0; buttonIndex <= startButtonIndex; buttonIndex++)
			{
				yield return FactoryButtonEditor(scriptCommand, buttonIndex, languageModel);
			}
		}

		private BehaviorSupportButtonEditorViewModel FactoryButtonEditor(Snap.Core.Commands.Script scriptCommand, int index,
			ILanguageModel languageModel)
		{
			var buttonData = index >= scriptCommand.ScriptLines.Count
				? new BehaviorSupportButtonData(scriptCommand)
				: scriptCommand.ScriptLines[index].DeepCopy(scriptCommand);

			// SaveCurrentPageData is passed as the page's save action.
			return new BehaviorSupportButtonEditorViewModel(buttonData, "ScriptLine", languageModel,
				SaveCurrentPageData, Editor);
		}
	}
}
