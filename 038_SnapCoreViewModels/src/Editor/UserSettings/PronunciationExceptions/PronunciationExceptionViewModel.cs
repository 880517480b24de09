/*
 * Represents one pronunciation exception row. It exposes the row's target and replacement words,
 * an edit image, and a preview toggle whose image switches between listen and stop according to
 * PlayState. Editing and playback are delegated to the owning PronunciationExceptionsViewModel.
 * The owner reports playback progress back through PlaybackDelegate, which keeps PlayState
 * current. Both commands come from a CommandDictionary under fixed names.
 */
using MvvmCross.Commands;

using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Snap.Core.Services;
using Snap.Core.Ioc;
using Briteza.Sas;

namespace Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions
{
	public class PronunciationExceptionViewModel : SnapViewModelBase
	{
		private readonly CommandDictionary _commands;
		private readonly IBritezaImage _listenImage;
		private readonly PronunciationExceptionsViewModel _owner;
		private readonly IBritezaImage _stopImage;
		private PronunciationExceptionPreviewState _playState;
		private IBritezaImage _previewStateImage;

		public PronunciationExceptionViewModel (PronunciationExceptionsViewModel owner, PronunciationException pronunciationException)
		{
			_owner = owner;
			PronunciationException = pronunciationException;
			IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();
			_stopImage = resourceService.GetImage("pause_thin.emf");
			_listenImage = resourceService.GetImage("listen_teal.emf");
			EditImage = resourceService.GetImage("edit.emf");
			_commands = new CommandDictionary();
			// The image is assigned directly because the PlayState setter returns early when the
			// value is unchanged, and so might never set an image.
			PreviewStateImage = _listenImage;
			PlayState = PronunciationExceptionPreviewState.Stopped;
		}

		public PronunciationException PronunciationException { get; }

		public PronunciationExceptionPreviewState PlayState
		{
			get => _playState;
			set
			{
				if (_playState == value)
					return;
				_playState = value;
				// TogglePreviewCommand is re-raised so bindings read the command again when the
				// play state changes.
				RaisePropertyChanged(() => TogglePreviewCommand);
				RaisePropertyChanged(() => PlayState);
				// Playing shows the stop image, and every other state shows the listen image.
				PreviewStateImage = value == PronunciationExceptionPreviewState.Playing ? _stopImage : _listenImage;
			}
		}

		public IBritezaImage PreviewStateImage
		{
			get => _previewStateImage;
			private set
			{
				if (Equals(_previewStateImage, value))
					return;
				_previewStateImage = value;
				RaisePropertyChanged(() => PreviewStateImage);
			}
		}

		public string TargetWord => PronunciationException.TargetWord;

		public string ReplacementWord => PronunciationException.ReplacementWord;

		public IBritezaImage EditImage { get; }

		public IMvxCommand EditCommand => _commands.Get(() => _owner.EditCommand.Execute(this), "EditCommand");

		public IMvxCommand TogglePreviewCommand
		{
			get
			{
				return _commands.Get(() =>
				                     {
					                     // The toggle acts on the current PlayState: while playing
					                     // it asks the owner to stop, and otherwise it asks the
					                     // owner to start a preview of this row with
					                     // PlaybackDelegate as the progress callback.
					                     if (PlayState == PronunciationExceptionPreviewState.Playing)
						                     _owner.StopPreview();
					                     else
						                     _owner.StartPreview(this, PlaybackDelegate);
				                     },
				                     "TogglePreviewCommand");
			}
		}
		
		private void PlaybackDelegate (PlaybackTrigger trigger, object tag)
		{
			// Only PlaybackEnded and PlaybackAborted count as stopped. Any other trigger marks the
			// row as playing.
			if (trigger == PlaybackTrigger.PlaybackEnded || trigger == PlaybackTrigger.PlaybackAborted)
				PlayState = PronunciationExceptionPreviewState.Stopped;
			else
				PlayState = PronunciationExceptionPreviewState.Playing;
		}
	}
}
