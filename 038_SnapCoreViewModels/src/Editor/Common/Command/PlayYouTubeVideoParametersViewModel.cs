/*
 * Edits the parameters of a play-video command: the URL, optional start and end times in seconds,
 * and the action taken when the video finishes. Every value is read from and written straight into
 * the wrapped command object, so the view model keeps no copy of them. Setting the URL trims and
 * stores it, may take a start time from a "&t=" query parameter, and schedules a debounced
 * validation that sets the URL error text once changes have stopped for 750 ms. Start and end
 * toggles gate the time-picker commands, and turning a toggle off resets its time to zero. The
 * time picker opens as a popover, anchored by functions the view supplies, and it replaces any
 * picker already open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Commands;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.ModalWindows;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
	public class PlayYouTubeVideoParametersViewModel : SnapViewModelBase, ICommandParametersEditorViewModel
	{
		/// <summary>
		/// Static caches shared by every instance, filled on first use by the AppLauncher and
		/// Clipboard properties.
		/// </summary>
		private static AppLauncherService _appLauncher;
		private static IClipboard _clipboard;
		private readonly Snap.Core.Commands.PlayYouTubeVideo _command;
		private readonly IDialogPresenter _dialogPresenter;
		private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<PlayYouTubeVideoParametersViewModel>>();
		private readonly string _parentTitleKey;
		private readonly IResourceService _resourceService;
		/// <summary>
		/// Source for the latest pending validation; each Debounce call cancels the previous one
		/// before it creates a new one.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;
		private bool _endTimeEnabled;
		private bool _startTimeEnabled;
		/// <summary>
		/// The picker that is currently open, or null; OpenTimePickerDialog keeps at most one open.
		/// </summary>
		private TimePickerDialogViewModel _timePickerDialogViewModel;

		public PlayYouTubeVideoParametersViewModel(Snap.Core.Commands.PlayYouTubeVideo playYouTubeVideoCommand,
			string parentTitleKey)
		{
			_command = playYouTubeVideoCommand;
			_parentTitleKey = parentTitleKey;
			_dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
			_resourceService = CoreIoc.Provider.Resolve<IResourceService>();

			PasteCommand = new MvxAsyncCommand(() => HandlePaste());
			OpenURLCommand = new MvxAsyncCommand(() => HandleOpenURL());

			PasteImage = _resourceService.GetImage("paste_teal.emf");
			OpenURLImage = _resourceService.GetImage("hyperlink.emf");

			// The toggles start from the stored times: a saved StartTime of 90 shows the toggle
			// on, and 0 shows it off. The backing fields already start false, so a false here does
			// nothing and zeroes no time.
			StartTimeEnabled = StartTime > 0;
			EndTimeEnabled = EndTime > 0;

			// These commands are created after the toggles are set, which is why the toggle
			// setters use ?. on them. CanExecute reads the toggles, and the setters raise
			// CanExecuteChanged so the picker buttons follow.
			ShowStartTimePickerCommand = new MvxCommand(() => OpenTimePickerDialog(true), () => StartTimeEnabled);
			ShowEndTimePickerCommand = new MvxCommand(() => OpenTimePickerDialog(false), () => EndTimeEnabled);

			// Validation runs through the debounce, so the initial error text appears about 750 ms
			// after construction.
			Validate();
			Localize();
		}


		/// <summary>
		/// Resolved from the container on first access and then kept in the static field.
		/// </summary>
		private static AppLauncherService AppLauncher =>
			_appLauncher ?? (_appLauncher = CoreIoc.Provider.Resolve<AppLauncherService>());

		private static IClipboard Clipboard => _clipboard ?? (_clipboard = CoreIoc.Provider.Resolve<IClipboard>());


		#region ILocalizable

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

		public string VideoUrlTitleLabel
		{
			get => _urlTitleLabel;

			private set
			{
				if (string.Equals(_urlTitleLabel, value, StringComparison.Ordinal))
					return;
				_urlTitleLabel = value;
				RaisePropertyChanged(() => VideoUrlTitleLabel);
			}
		}

		public string ClipVideoSectionTitle
		{
			get => _clipVideoSectionTitle;

			private set
			{
				if (string.Equals(_clipVideoSectionTitle, value, StringComparison.Ordinal))
					return;
				_clipVideoSectionTitle = value;
				RaisePropertyChanged(() => ClipVideoSectionTitle);
			}
		}

		public string VideoUrlSectionTitle
		{
			get => _videoUrlSectionTitle;

			private set
			{
				if (string.Equals(_videoUrlSectionTitle, value, StringComparison.Ordinal))
					return;
				_videoUrlSectionTitle = value;
				RaisePropertyChanged(() => VideoUrlSectionTitle);
			}
		}

		public string VideoUrlErrorText
		{
			get => _videoUrlErrorText;

			private set
			{
				if (string.Equals(_videoUrlErrorText, value, StringComparison.Ordinal))
					return;
				_videoUrlErrorText = value;
				RaisePropertyChanged(() => VideoUrlErrorText);
			}
		}

		public string StartTimeTitleLabel
		{
			get => _startTimeTitleLabel;

			private set
			{
				if (string.Equals(StartTimeTitleLabel, value, StringComparison.Ordinal))
					return;
				_startTimeTitleLabel = value;
				RaisePropertyChanged(() => StartTimeTitleLabel);
			}
		}

		public string EndTimeTitleLabel
		{
			get => _endTimeTitleLabel;

			private set
			{
				if (string.Equals(_endTimeTitleLabel, value, StringComparison.Ordinal))
					return;
				_endTimeTitleLabel = value;
				RaisePropertyChanged(() => EndTimeTitleLabel);
			}
		}

		public string VideoCompleteActionTitleLabel
		{
			get => _videoCompleteActionTitleLabel;

			private set
			{
				if (string.Equals(_videoCompleteActionTitleLabel, value, StringComparison.Ordinal))
					return;
				_videoCompleteActionTitleLabel = value;
				RaisePropertyChanged(() => VideoCompleteActionTitleLabel);
			}
		}

		public string DoNothingTitleLabel
		{
			get => _doNothingTitleLabel;

			private set
			{
				if (string.Equals(_doNothingTitleLabel, value, StringComparison.Ordinal))
					return;
				_doNothingTitleLabel = value;
				RaisePropertyChanged(() => DoNothingTitleLabel);
			}
		}

		public string PlayNextTitleLabel
		{
			get => _playNextTitleLabel;

			private set
			{
				if (string.Equals(_playNextTitleLabel, value, StringComparison.Ordinal))
					return;
				_playNextTitleLabel = value;
				RaisePropertyChanged(() => PlayNextTitleLabel);
			}
		}

		public string CloseTitleLabel
		{
			get => _closeTitleLabel;

			private set
			{
				if (string.Equals(_closeTitleLabel, value, StringComparison.Ordinal))
					return;
				_closeTitleLabel = value;
				RaisePropertyChanged(() => CloseTitleLabel);
			}
		}

		/// <summary>
		/// Text formatted from StartTime; the StartTime setter raises a change for this label so
		/// the button text refreshes.
		/// </summary>
		public string StartTImeButtonLabel => YouTubeHelper.TotalSecondsToString(StartTime);

		public string EndTimeButtonLabel => YouTubeHelper.TotalSecondsToString(EndTime);

		/// <summary>
		/// Set by the view to supply the popover anchor; OpenTimePickerDialog passes it along when
		/// the start picker opens.
		/// </summary>
		public Func<PopoverDialogSource> GetStartTimePickerDialogSource
		{
			get => _getStartTimePickerDialogSource;
			set
			{
				if (Equals(_getStartTimePickerDialogSource, value))
					return;
				_getStartTimePickerDialogSource = value;
				RaisePropertyChanged(() => GetStartTimePickerDialogSource);

			}
		}
		
		public Func<PopoverDialogSource> GetEndTimePickerDialogSource
		{
			get => _getEndTimePickerDialogSource;
			set
			{
				if (Equals(_getEndTimePickerDialogSource, value))
					return;
				_getEndTimePickerDialogSource = value;
				RaisePropertyChanged(() => GetEndTimePickerDialogSource);

			}
		}
		
		public IMvxCommand ShowStartTimePickerCommand { get; }
		public IMvxCommand ShowEndTimePickerCommand { get; }
		public IMvxCommand PasteCommand { get; }
		public IMvxCommand OpenURLCommand { get; }

		public IBritezaImage PasteImage { get; }
		public IBritezaImage OpenURLImage { get; }


		private string _urlTitleLabel;
		private string _clipVideoSectionTitle;
		private string _videoUrlSectionTitle;
		private string _videoUrlErrorText;
		private Func<PopoverDialogSource> _getStartTimePickerDialogSource;
		private Func<PopoverDialogSource> _getEndTimePickerDialogSource;
		private string _startTimeTitleLabel;
		private string _endTimeTitleLabel;
		private string _videoCompleteActionTitleLabel;
		private string _doNothingTitleLabel;
		private string _playNextTitleLabel;
		private string _closeTitleLabel;
		private string _parentTitle;

		#endregion

		#region ICommandParametersEditorViewModel

		/// <summary>
		/// Reads and writes the command's Url directly; the stored value is the trimmed one.
		/// </summary>
		public string VideoUrl
		{
			get => _command.Url;

			set
			{
				if (string.Equals(VideoUrl, value, StringComparison.Ordinal))
					return;
				SetVideoUrl(value);
				Validate();
				RaisePropertyChanged(() => VideoUrl);
			}
		}

		public bool StartTimeEnabled
		{
			get => _startTimeEnabled;

			set
			{
				if (_startTimeEnabled == value)
					return;

				_startTimeEnabled = value;

				RaisePropertyChanged(() => StartTimeEnabled);
				ShowStartTimePickerCommand?.RaiseCanExecuteChanged();

				// Turning the toggle off clears the time to 0, so the toggle shows off again the
				// next time the editor opens.
				if (!_startTimeEnabled)
					StartTime = 0;
			}
		}

		public int StartTime
		{
			get => _command.StartTime;

			set
			{
				// Setting the same number of seconds raises no notifications.
				if (StartTime == value)
					return;

				_command.StartTime = value;
				RaisePropertyChanged(() => StartTImeButtonLabel);
				RaisePropertyChanged(() => StartTime);
			}
		}


		public bool EndTimeEnabled
		{
			get => _endTimeEnabled;

			set
			{
				if (_endTimeEnabled == value)
					return;

				_endTimeEnabled = value;

				RaisePropertyChanged(() => EndTimeEnabled);
				ShowEndTimePickerCommand?.RaiseCanExecuteChanged();

				if (!_endTimeEnabled)
					EndTime = 0;
			}
		}

		public int EndTime
		{
			get => _command.EndTime;

			set
			{
				if (EndTime == value)
					return;

				_command.EndTime = value;
				RaisePropertyChanged(() => EndTimeButtonLabel);
				RaisePropertyChanged(() => EndTime);
			}
		}


		public VideoCompleteAction VideoCompleteAction
		{
			get => _command.VideoCompleteAction;

			set
			{
				if (VideoCompleteAction == value)
					return;

				_command.VideoCompleteAction = value;
				RaisePropertyChanged(() => VideoCompleteAction);
			}
		}


		public CommandHandler Command => _command;

		private string _pageTitleText;


		public string PageTitleText
		{
			get => _pageTitleText;
			private set
			{
				if (string.Equals(_pageTitleText, value, StringComparison.Ordinal))
					return;
				_pageTitleText = value;
				RaisePropertyChanged(() => PageTitleText);
			}
		}


		public Type ActualViewModelType =>GetType();
		
		#endregion


		public void Localize()
		{
			PageTitleText = Strings.PlayYouTubeVideoCmdNameKey;
			// ParentTitle is looked up by key through the Localizer for the current culture, while
			// the other labels are read directly from Strings.
			ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
			VideoUrlTitleLabel = Strings.UrlTitle;
			VideoUrlSectionTitle = Strings.YouTubeVideoUrlTitle;
			StartTimeTitleLabel = Strings.StartTimeTitle;
			EndTimeTitleLabel = Strings.EndTimeTitle;
			VideoCompleteActionTitleLabel = Strings.VideoCompletionActionTitle;
			DoNothingTitleLabel = Strings.VideoCompleteAction_None;
			PlayNextTitleLabel = Strings.VideoCompleteAction_PlayNext;
			CloseTitleLabel = Strings.VideoCompleteAction_Close;
			ClipVideoSectionTitle = Strings.ClipVideoTitle;
		}

		/// <summary>
		/// Clipboard text that is blank or only whitespace is ignored, so pasting can't clear the
		/// URL.
		/// </summary>
		private async Task HandlePaste()
		{
			var text = await Clipboard.GetTextAsync();
			if (!string.IsNullOrWhiteSpace(text))
				VideoUrl = text;
		}

		/// <summary>
		/// Builds a watch URI from the command's VideoId and returns the launcher's bool result.
		/// </summary>
		private Task<bool> HandleOpenURL()
		{
			var uri = YouTubeHelper.GetWatchUri(_command.VideoId);
			return AppLauncher.LaunchApp(uri);
		}

		/// <summary>
		/// Stores the trimmed URL and takes a start time from the "&amp;t=" parameter only while
		/// the start toggle is off, so a start time already set is kept. The text between "&amp;t="
		/// and the next '&amp;' is parsed: "...?v=abc&amp;t=1m30s&amp;x=1" gives "1m30s", which
		/// gives 90, and the toggle turns on.
		/// </summary>
		private void SetVideoUrl(string url)
		{
			_command.Url = url?.Trim();
			const string startTimeParam = "&t=";
			if (url.Contains(startTimeParam))
				if (!StartTimeEnabled)
				{
					var timeString = url.Split(startTimeParam)[1].Split('&')[0];
					StartTime = ParseStartTimeFromQueryParam(timeString);

					// A parsed time of 0 leaves the toggle off.
					if (StartTime > 0)
						StartTimeEnabled = true;
				}

			RaisePropertyChanged(() => VideoUrl);
		}

		private void OpenTimePickerDialog(bool isStartTime)
		{
			// Closes any open picker first, so only one is shown.
			if (_timePickerDialogViewModel != null)
			{
				_dialogPresenter.CloseDialog(_timePickerDialogViewModel);
				_timePickerDialogViewModel = null;
			}

			// The picker starts at the current seconds. Its callback copies the picker's
			// TotalSeconds into the matching time, then closes the dialog and clears the field.
			_timePickerDialogViewModel =
				new TimePickerDialogViewModel(isStartTime ? StartTime : EndTime, (result) =>
				{
					if (isStartTime)
						StartTime = _timePickerDialogViewModel.TotalSeconds;
					else
						EndTime = _timePickerDialogViewModel.TotalSeconds;

					_dialogPresenter.CloseDialog(_timePickerDialogViewModel);
					_timePickerDialogViewModel = null;
				});


			// The start or end anchor function is chosen to match the time being edited.
			_dialogPresenter.ShowDialog(new PopoverDialogInfo(_timePickerDialogViewModel,
				isStartTime ? GetStartTimePickerDialogSource : GetEndTimePickerDialogSource, () => true, false));
		}

		private void Validate()
		{
			void ValidateAction()
			{
				// Checks run in order: an empty URL gives the empty error, no video id gives the
				// invalid error, an id with an empty video title gives the not-found error, and
				// otherwise the error is cleared to null.
				if (string.IsNullOrWhiteSpace(_command.Url))
				{
					VideoUrlErrorText = Strings.YouTubeEmptyUrlError;
					return;
				}

				var videoIdFromUrl = _command.VideoId;
				// Do we have a video Id from the url 
				if (videoIdFromUrl != null)
					VideoUrlErrorText =
						string.IsNullOrWhiteSpace(_command.VideoDetails.VideoTitle)
							? Strings.YouTubeVideoNotFoundError
							: null;
				else
					VideoUrlErrorText = Strings.YouTubeInvalidUrlError;
			}

			// Each call restarts the 750 ms wait, so quick typing validates once, after the last
			// change. The task is not awaited, and the logger is passed to FireAndForget.
			Debounce(ValidateAction, 750).FireAndForget(_logger);
		}

		/// <summary>
		/// Quick and dirty debounce
		/// </summary>
		private async Task Debounce(Action action, int delay)
		{
			// Cancelling the earlier source makes its pending Task.Delay throw
			// TaskCanceledException, which the catch below swallows.
			_cancellationTokenSource?.Cancel();

			_cancellationTokenSource = new CancellationTokenSource();
			var token = _cancellationTokenSource.Token;

			try
			{
				await Task.Delay(delay, token);
				// Checked again after the delay, so a cancel that arrives just as the delay ends
				// still skips the action.
				if (!token.IsCancellationRequested)
					action.Invoke();
			}
			catch (TaskCanceledException)
			{
				// no-op
			}
		}

		/// <summary>
		/// Parses optional h, m and s parts in that order into total seconds. "1h2m3s" gives hours
		/// 1, then "2m3s" gives minutes 2, then "3s" fails TryParse and gives 3 before the 's', for
		/// 3723 in all. "90" parses directly as 90 seconds, and "1m" leaves an empty remainder,
		/// which counts as 0, for 60.
		/// </summary>
		private static int ParseStartTimeFromQueryParam(string timeString)
		{
			var hours = timeString.Contains('h') ? float.Parse(timeString.Split('h')[0]) : 0;
			if (timeString.Contains('h'))
				timeString = timeString.Substring(timeString.IndexOf('h') + 1);
			var minutes = timeString.Contains('m') ? float.Parse(timeString.Split('m')[0]) : 0;
			if (timeString.Contains('m'))
				timeString = timeString.Substring(timeString.IndexOf('m') + 1);
			// This one takes a little finesse. Its unclear if YouTube always passes the unit seconds.
			// Assume we are passing a total seconds runtime. 
			if (!float.TryParse(timeString, out var seconds))
				seconds = timeString.Contains('s') ? float.Parse(timeString.Split('s')[0]) : 0;

			// The cast drops any fraction: "1.5m" gives 90, and "2.7s" gives 2.
			return (int)(hours * 3600 + minutes * 60 + seconds);
		}
	}
}
