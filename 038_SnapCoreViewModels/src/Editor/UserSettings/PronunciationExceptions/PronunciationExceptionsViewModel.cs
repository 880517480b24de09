/*
 * Backs the pronunciation-exceptions editor for one voice. It mirrors the voice's exception
 * collection into row view models, opens modal dialogs for adding, editing and importing, and
 * plays a spoken preview of a row. One modal at a time is tracked in _modalEditorViewModel. The
 * modal-ended handlers close it, clear the field and then apply the result to the collection. One
 * preview token is held at a time, and StopPreview cancels it. StopPreview runs before the current
 * row changes, when the editor changes, on removal and on disposal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

using MvvmCross.ViewModels;

using Snap.Core.Services;
using Snap.Core.Tts;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Storage;
using Snap.Core.ViewModels.Common;
using Snap.Core.Locale;
using Snap.Core.DataModel;
using Snap.Core.EntityModel.PronunciationExceptions;
using Snap.Core.EntityModel.PronunciationExceptions.Replacement;
using Snap.Core.LanguageModel;
using Briteza.Sas;
using Briteza.Tts;

namespace Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions
{
	[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
	public class PronunciationExceptionsViewModel : SnapViewModelBase, IEditorViewModel
	{
		/// <summary>
		/// These keys are passed to the editor dialog as its title keys, one for editing an
		/// existing exception and one for adding a new one.
		/// </summary>
		private const string EDIT_PRONUNCIATION_EXCEPTION_TITLE_KEY = "EditPronunciationExceptionTitle";
		private const string ADD_PRONUNCIATION_EXCEPTION_TITLE_KEY = "AddPronunciationExceptionTitle";

		private readonly CommandDictionary _commands;
		private readonly IDialogPresenter _dialogPresenter;
		private readonly string _parentTitleKey;
		private readonly PronunciationExceptionViewModels _pronunciationExceptionViewModels;
		private readonly Voice _voice;
		private PronunciationExceptionViewModel _currentViewModel;
		private IPageSetEditor _editor;
		private ISasCancellationToken _previewToken;
		private PronunciationExceptionCollection _pronunciationExceptionCollection;
		private ModalViewModel _modalEditorViewModel;
		private string _parentTitle;
		private ISnapSas _sasHelper;
		private string _titleLabel;
		private string _deleteLabel;
		private string _wordLabel;
		private string _pronunciationLabel;
		private string _addPronunciationExceptionLabel;
		private string _importLabel;

		public PronunciationExceptionsViewModel (IPageSetEditor editor, Voice voice, string parentTitleKey)
		{
			_dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
			_voice = voice;
			// The factory gives each row this view model as its owner, so the rows can call back
			// into StartPreview, StopPreview and EditCommand.
			_pronunciationExceptionViewModels = new PronunciationExceptionViewModels(FactoryPronunciationExceptionViewModel);
			// HasNoPronunciationExceptions is computed from the list count, so any change to the
			// list must raise it by hand.
			_pronunciationExceptionViewModels.CollectionChanged += (sender, args) => RaisePropertyChanged(() => HasNoPronunciationExceptions);
			_commands = new CommandDictionary();
			PronunciationExceptionCollection = voice.PronunciationExceptions;
			Editor = editor;
			_parentTitleKey = parentTitleKey;
			// Localize runs last because ParentTitle needs _parentTitleKey, which is assigned just
			// above.
			Localize();
		}

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
		public PronunciationExceptionCollection PronunciationExceptionCollection
		{
			get { return _pronunciationExceptionCollection; }
			private set
			{
				if (Equals(_pronunciationExceptionCollection, value))
					return;
				_pronunciationExceptionCollection = value;
				RaisePropertyChanged(() => EditCommand);
				RaisePropertyChanged(() => NewCommand);
				RaisePropertyChanged(() => ImportCommand);
				RaisePropertyChanged(() => PronunciationExceptionCollection);
				// SetSource runs after the notifications and rebuilds the row list from the new
				// collection.
				_pronunciationExceptionViewModels.SetSource(_pronunciationExceptionCollection);
			}
		}

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
		[PropertyChanged.DoNotCheckEquality]
		public PronunciationExceptionViewModel CurrentViewModel
		{
			get { return _currentViewModel; }
			set
			{
				// The setter has no equality check and always stops the preview first. This is why
				// StartPreview's assignment cancels any running preview before it starts a new
				// one.
				StopPreview();
				_currentViewModel = value;
				RaisePropertyChanged(() => EditCommand);
				RaisePropertyChanged(() => NewCommand);
				RaisePropertyChanged(() => CurrentViewModel);
			}
		}

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
		public System.Collections.IList PronunciationExceptions => _pronunciationExceptionViewModels;

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
		public bool HasNoPronunciationExceptions => PronunciationExceptions.Count == 0;

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
		public string ParentTitle
		{
			get => _parentTitle;
			private set
			{
				if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
					return;
				_parentTitle = value;
				RaisePropertyChanged(() => ParentTitle);
			}
		}

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
		public string TitleLabel
		{
			get => _titleLabel;
			private set
			{
				if (string.Equals(_titleLabel, value, StringComparison.Ordinal))
					return;
				_titleLabel = value;
				RaisePropertyChanged(() => TitleLabel);
			}
		}

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
		public string DeleteLabel
		{
			get => _deleteLabel;
			private set
			{
				if (string.Equals(_deleteLabel, value, StringComparison.Ordinal))
					return;
				_deleteLabel = value;
				RaisePropertyChanged(() => DeleteLabel);
			}
		}

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
		public string WordLabel
		{
			get => _wordLabel;
			private set
			{
				if (string.Equals(_wordLabel, value, StringComparison.Ordinal))
					return;
				_wordLabel = value;
				RaisePropertyChanged(() => WordLabel);
			}
		}

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
		public string PronunciationLabel
		{
			get => _pronunciationLabel;
			private set
			{
				if (string.Equals(_pronunciationLabel, value, StringComparison.Ordinal))
					return;
				_pronunciationLabel = value;
				RaisePropertyChanged(() => PronunciationLabel);
			}
		}

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
		public string AddPronunciationExceptionLabel
		{
			get => _addPronunciationExceptionLabel;
			private set
			{
				if (string.Equals(_addPronunciationExceptionLabel, value, StringComparison.Ordinal))
					return;
				_addPronunciationExceptionLabel = value;
				RaisePropertyChanged(() => AddPronunciationExceptionLabel);
			}
		}

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
		public string ImportLabel
		{
			get => _importLabel;
			private set
			{
				if (string.Equals(_importLabel, value, StringComparison.Ordinal))
					return;
				_importLabel = value;
				RaisePropertyChanged(() => ImportLabel);
			}
		}

		/// <summary>
		/// The speech helper is resolved on first use and then reused.
		/// </summary>
		private ISnapSas SasHelper => _sasHelper ?? (_sasHelper = CoreIoc.Provider.Resolve<ISnapSas>());

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
		public ICommand EditCommand => _commands.Get<PronunciationExceptionViewModel>(vm =>
		                                                                              {
			                                                                              // The chosen row is remembered so that
			                                                                              // OnPronunciationExceptionEditorModalEnded knows
			                                                                              // which exception to replace.
			                                                                              CurrentViewModel = vm;
			                                                                              // The editor opens prefilled with the row's target
			                                                                              // and replacement words.
			                                                                              _modalEditorViewModel = new PronunciationExceptionEditorViewModel(OnPronunciationExceptionEditorModalEnded,
			                                                                                                                                                _editor,
			                                                                                                                                                PronunciationExceptionCollection,
			                                                                                                                                                vm.TargetWord,
			                                                                                                                                                vm.ReplacementWord,
			                                                                                                                                                EDIT_PRONUNCIATION_EXCEPTION_TITLE_KEY,
			                                                                                                                                                _voice);
			                                                                              _dialogPresenter.ShowDialog(new StandardDialogInfo(_modalEditorViewModel, null));
		                                                                              },
		                                                                              "EditCommand");

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
		public ICommand NewCommand => _commands.Get(() =>
		                                            {
			                                            // Clearing the current row also stops any running
			                                            // preview.
			                                            CurrentViewModel = null;
			                                            _modalEditorViewModel = new PronunciationExceptionEditorViewModel(OnPronunciationExceptionEditorModalEnded,
			                                                                                                              _editor,
			                                                                                                              PronunciationExceptionCollection,
			                                                                                                              ADD_PRONUNCIATION_EXCEPTION_TITLE_KEY,
			                                                                                                              _voice);
			                                            _dialogPresenter.ShowDialog(new StandardDialogInfo(_modalEditorViewModel, null));
		                                            },
		                                            "NewCommand");

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
		public ICommand ImportCommand => _commands.Get(() =>
		                                               {
			                                               // Clearing the current row also stops any running
			                                               // preview before the import dialog opens.
			                                               CurrentViewModel = null;
			                                               _modalEditorViewModel = new PronunciationExceptionImportViewModel(OnPronunciationExceptionImportModalEnded,
			                                                                                                                 _editor,
			                                                                                                                 PronunciationExceptionCollection.ConnectionOwner,
			                                                                                                                 PronunciationExceptionCollection);
			                                               _dialogPresenter.ShowDialog(new StandardDialogInfo(_modalEditorViewModel, null));
		                                               },
		                                               "ImportCommand");

		/// <summary>
		/// Disposal only stops a running preview. Dispose(false) does nothing.
		/// </summary>
		public void Dispose ()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public IPageSetEditor Editor
		{
			get { return _editor; }
			set
			{
				if (Equals(_editor, value))
					return;
				// Changing the editor stops the preview and closes any open modal, because that
				// modal was built with the previous editor.
				StopPreview();
				if (_modalEditorViewModel != null)
				{
					_dialogPresenter.CloseDialog(_modalEditorViewModel);
					_modalEditorViewModel = null;
				}
				_editor = value;
				RaisePropertyChanged(() => EditCommand);
				RaisePropertyChanged(() => NewCommand);
				RaisePropertyChanged(() => ImportCommand);
				RaisePropertyChanged(() => Editor);
			}
		}

		public void Localize ()
		{
			// ParentTitle is looked up from the key at runtime in the current Strings culture. The
			// other labels come straight from resource properties.
			ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
			TitleLabel = Strings.PronunciationExceptionsTitle;
			DeleteLabel = Strings.GenericDelete;
			WordLabel = Strings.WordTitle;
			PronunciationLabel = Strings.PronunciationTitle;
			AddPronunciationExceptionLabel = Strings.AddPronunciationExceptionTitle;
			ImportLabel = Strings.ImportFromAnotherVoiceTitle;
		}

		protected virtual void Dispose (bool disposing)
		{
			if (!disposing)
				return;
			StopPreview();
		}

		public void RemoveException (PronunciationException exception)
		{
			// Stops playback first so that a preview of the exception being removed does not keep
			// running.
			StopPreview();
			PronunciationExceptionCollection.Remove(exception);
		}

		public void StartPreview (PronunciationExceptionViewModel exception, PlaybackDelegate playbackDelegate)
		{
			CurrentViewModel = exception;
			// The returned token is kept so that StopPreview can cancel this playback. Setting
			// CurrentViewModel above has already cancelled the previous one.
			_previewToken = SasHelper.Play(SnapSas.DefaultSequencer,
				       (state, user) =>
				       {
					       // The replacement text is passed through the page set's language model
					       // with this voice's pronunciation lookup before it is spoken, so the
					       // preview uses that lookup rather than the raw replacement text.
					       var context = _voice.CreatePronunciationReplacementContext(PronunciationReplacementOrigination.UserInput);
					       var updatedText = ((IPageSetManagement)user).PageSet.LanguageModel.ReplaceWords(exception.ReplacementWord, context.GetPronunciationForWord);

					       // The speech uses the voice's language, rate and pitch, and the volume
					       // the user has set for this voice. Playback progress goes to the row's
					       // delegate.
					       return new PlaybackContext
					              {
						              PlaybackMode = PlaybackMode.Auto,
						              PlaybackDelegate = playbackDelegate,
						              Token = new SpeechToken
						                      {
							                      Speakable = new SpeakableText(updatedText, _voice.Info.Language, null).ToSasSpeakable(),
							                      Voice = _voice.Info.ToSasVoiceInfo(),
							                      Rate = _voice.Rate,
							                      Pitch = _voice.Pitch,
							                      Volume = user.GetVolume(_voice)
						                      }
					              };
				       });
		}

		public void StopPreview ()
		{
			// The token is cancelled and then cleared, so calling this again, or calling it with
			// no preview, is harmless.
			_previewToken?.Cancel();
			_previewToken = null;
		}

		private void OnPronunciationExceptionEditorModalEnded (ModalResult modalResult)
		{
			// The cast is taken before the field is cleared. It yields null when the tracked modal
			// is the import dialog or nothing is tracked, and in that case the dialog is still
			// closed but nothing is applied.
			var pronunciationExceptionEditorViewModel = _modalEditorViewModel as PronunciationExceptionEditorViewModel;
			_dialogPresenter.CloseDialog(_modalEditorViewModel);
			_modalEditorViewModel = null;
			if (pronunciationExceptionEditorViewModel == null)
				return;
			if (modalResult == ModalResult.Cancel)
				return;
			// The target word is trimmed, while the replacement is stored exactly as entered. A
			// null target stays null.
			var targetWord = pronunciationExceptionEditorViewModel.TargetWord?.Trim();
			var replacementWord = pronunciationExceptionEditorViewModel.ReplacementWord;
			// New exceptions are simply added. An edit is a remove followed by an add, because
			// this code never changes an exception in place.
			if (pronunciationExceptionEditorViewModel.IsNewException)
			{
				PronunciationExceptionCollection.Add(targetWord, replacementWord);
			}
			else if ((CurrentViewModel != null) &&  PronunciationExceptionCollection.Remove(CurrentViewModel.PronunciationException))
			{
				PronunciationExceptionCollection.Add(targetWord, replacementWord);
			}
		}

		private void OnPronunciationExceptionImportModalEnded (ModalResult modalResult)
		{
			var pronunciationExceptionImportViewModel = _modalEditorViewModel as PronunciationExceptionImportViewModel;
			_dialogPresenter.CloseDialog(_modalEditorViewModel);
			_modalEditorViewModel = null;
			if (pronunciationExceptionImportViewModel == null)
				return;
			if (modalResult == ModalResult.Cancel)
				return;
			var ttsVoiceInfo = pronunciationExceptionImportViewModel.SelectedVoice;
			// All exceptions of the voice chosen in the import dialog are brought into this
			// collection.
			PronunciationExceptionCollection.ImportPronunciationExceptionsFromVoice(ttsVoiceInfo);
		}

		/// <summary>
		/// Target-typed new builds the row with this view model as its owner.
		/// </summary>
		private PronunciationExceptionViewModel FactoryPronunciationExceptionViewModel (PronunciationException pronunciationException) => new(this, pronunciationException);

		/// <summary>
		/// A closed generic subclass that only fixes the row and source types of the synchronised
		/// list base.
		/// </summary>
		private class PronunciationExceptionViewModels : ObservableSyncListViewModelsBase<PronunciationExceptionViewModel,PronunciationException>
		{
			public PronunciationExceptionViewModels (Func<PronunciationException,PronunciationExceptionViewModel> factoryItem)
					: base(factoryItem)
			{
			}
		}
	}
}
