/*
 * Drives a modal dialog that collects feedback text, an optional email and optional log files,
 * then uploads them with device, app and locale details. When SendLog is set, the send command
 * copies the two newest .log files from the user data logs folder into the temp folder, may
 * replace the second one with a log downloaded by the midas service, and writes a product sources
 * dump to a temp file. Collection errors are logged and the attachments are dropped, but the
 * upload still runs. Afterwards the streams are disposed, the temp files are deleted, and the
 * result is shown. On success the dialog closes with Ok after two seconds; on failure sending is
 * re-enabled after four. Services are resolved lazily from CoreIoc, and Localize fills the label
 * properties.
 */
using System;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Briteza.Device;
using Briteza.HardwareInfo;

namespace Snap.Core.ViewModels.Editor.SystemSettings;

public sealed class SystemSettingsFeedbackDialogViewModel : ModalViewModel, ILocalizable
{
	/// <summary>
	/// Exposed to the view as MaxFeedbackLength and shown as the denominator in
	/// FeedbackCharactersText.
	/// </summary>
	private const int MaxFeedbackCharacters = 5000;
	/// <summary>
	/// Length at which ShowFeedbackCharacterCount turns true: 3999 characters hides the counter and
	/// 4000 shows it.
	/// </summary>
	private const int ShowFeedbackCharactersRemainingCount = 4000;
	
	private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<SystemSettingsFeedbackDialogViewModel>>();

	private IApplicationInfo _appInfo;
	private IAppPaths _appPaths;
	private IDevice _device;
	private string _feedbackText;
	private IHardwareInfo _hardwareInfo;
	private QuadaDorApi _quadaDorApi;
	private bool _sendingInProgress;
	private ISnapProductManager _snapProductManager;

	private string _titleLabel;
	private string _emailTitle;
	private string _emailText;
	private string _feedbackTitle;
	private string _sendLogTitle;
	private bool _sendLog;
	private string _sendLabel;
	private string _cancelLabel;
	private string _sendStatusText;
	private bool _showSendCompleteStatus;
	private bool _showSpinner;

	public SystemSettingsFeedbackDialogViewModel(
		string pageSetContentIdentifier,
		string pageSetSchemaVersion,
		Action<ModalResult> resultAction) : base(resultAction)
	{
		// Runs only while the predicate at the end sees non-whitespace FeedbackText; the
		// FeedbackText setter re-raises CanExecuteChanged so the button follows typing.
		SendCommand = new MvxAsyncCommand(async () =>
		{
			SendingInProgress = true;
			ShowSpinner = true;
			SendStatusText = Strings.SendingFeedback;

			// Email is optional, so a null field stays null instead of throwing.
			var email = EmailText?.Trim();

			// FeedbackText has no null check here; the can-execute predicate requires it to be
			// non-whitespace.
			var feedbackText = FeedbackText.Trim();

			FileStream logFileStream = null;
			FileStream initialLogFileStream = null;
			FileStream productManagerLogFileStream = null;

			// An empty path means no temp file was created, and the cleanup below skips deletion
			// in that case.
			string tempLogFile = string.Empty;
			string tempLogFile2 = string.Empty;
			string productManagerLogFile = string.Empty;

			if (_sendLog)
			{
				try
				{
					var logFilesPath = new DirectoryInfo(Path.Combine(AppPaths.UserDataDir, "logs"));

					// Sorted newest first by LastWriteTime, so index 0 is the most recent log and
					// index 1 the one before it.
					var logFiles = logFilesPath.GetFiles("*.log").OrderByDescending(f => f.LastWriteTime).ToList();

					if (logFiles.Any())
					{
						var firstLogFile = logFiles.First();

						tempLogFile = Path.Combine(AppPaths.TempDir, firstLogFile.Name);

						// The upload reads from a temp copy rather than the live log; CopyTo
						// overwrites any leftover copy with the same name.
						firstLogFile = firstLogFile.CopyTo(tempLogFile, true);

						logFileStream = firstLogFile.OpenRead();
					}

					// With only one log file this block is skipped, and initialLogFileStream stays
					// null unless the midas download fills it.
					if (logFiles.Count > 1)
					{
						var secondLogFile = logFiles.Skip(1).First();

						tempLogFile2 = Path.Combine(AppPaths.TempDir, secondLogFile.Name);

						secondLogFile = secondLogFile.CopyTo(tempLogFile2, true);

						initialLogFileStream = secondLogFile.OpenRead();
					}

					// The service is optional; if it isn't registered, the second attachment stays
					// as chosen above.
					if (CoreIoc.Provider.TryResolve<IMidasLogCollectionService>(out var midasService))
					{
						var midasLogFile = Path.Combine(AppPaths.TempDir, "midas.log");

						// On success the downloaded log takes the second attachment slot, and its
						// description is prefixed to the feedback, e.g. "desc - my text".
						var midasResult = await midasService.TryDownloadLogs(midasLogFile, null, out var midasDescription);

						if (midasResult)
						{
							tempLogFile2 = midasLogFile;

							initialLogFileStream = File.OpenRead(tempLogFile2);

							feedbackText = midasDescription + " - " + feedbackText;
						}
					}

					// A non-blank dump of product sources becomes the third attachment.
					var productSources = await SnapProductManager.DumpProductSources();

					if (!string.IsNullOrWhiteSpace(productSources))
					{
						productManagerLogFile = Path.Combine(_appPaths.TempDir, "product_manager.log");

						productManagerLogFileStream = new FileStream(productManagerLogFile, FileMode.Create, FileAccess.ReadWrite);

						// leaveOpen is true, so disposing the writer at the end of this block
						// leaves the upload stream open.
						using var writer = new StreamWriter(productManagerLogFileStream, System.Text.Encoding.ASCII, -1, true);

						await writer.WriteAsync(productSources);

						await writer.FlushAsync();

						// Rewinds after writing so the upload reads the dump from its first byte.
						productManagerLogFileStream.Seek(0L, SeekOrigin.Begin);
					}
				}
				catch (Exception ex)
				{
					// Any failure drops every attachment collected so far, and the upload proceeds
					// without logs; the temp paths stay set, so cleanup still deletes those files.
					_logger.LogError(ex, "Error collecting logs for feedback.");

					// Nothing to do, this is a best-effort attempt to get logs.

					logFileStream?.Dispose();
					logFileStream = null;

					initialLogFileStream?.Dispose();
					initialLogFileStream = null;

					productManagerLogFileStream?.Dispose();
					productManagerLogFileStream = null;
				}
			}

			var success = false;

			try
			{
				// Any exception while gathering these details or during the upload counts as
				// failure and leaves success false.
				var deviceInfo = Device.GetInfo();

				await QuadaDorApi.UploadFeedbackAsync(
					email,
					AppInfo.GetBundleIdentifier(),
					AppInfo.GetVersion().ToString(),
					AppInfo.GetAppBuildProperties().AppType.ToString(),
					HardwareInfo.GetMyTdDeviceType(),
					deviceInfo.Model,
					deviceInfo.OperatingSystem.ToString(),
					deviceInfo.SystemVersion,
					CultureInfo.InstalledUICulture.ToString(),
					Localizer
						.Instance
						.CurrentLocale
						.IetfLanguageTag,
					pageSetContentIdentifier,
					pageSetSchemaVersion,
					feedbackText,
					logFileStream,
					initialLogFileStream,
					productManagerLogFileStream);

				success = true;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error uploading feedback.");
			}

			// The streams are closed before the temp files they read from are deleted.
			logFileStream?.Dispose();
			initialLogFileStream?.Dispose();
			productManagerLogFileStream?.Dispose();

			// Delete the copies we created of the log files.
			if (!string.IsNullOrEmpty(tempLogFile))
			{
				File.Delete(tempLogFile);
			}

			if (!string.IsNullOrEmpty(tempLogFile2))
			{
				File.Delete(tempLogFile2);
			}

			if (!string.IsNullOrEmpty(productManagerLogFile))
			{
				File.Delete(productManagerLogFile);
			}

			// The status text, spinner and completion flag change together, so the view switches
			// from progress to result.
			SendStatusText = success ? Strings.FeedbackSent : Strings.FeedbackError;
			ShowSpinner = false;
			ShowSendCompleteStatus = true;

			if (success)
			{
				// Wait for 2s before closing the dialog.

				await Task.Delay(2000);

				Close(ModalResult.Ok);

				return;
			}
			else
			{
				// On failure the error message stays up for four seconds, then SendingInProgress
				// is cleared and the dialog stays open.
				await Task.Delay(4000);

				SendingInProgress = false;
			}
		}, () => !string.IsNullOrWhiteSpace(FeedbackText));

		CancelCommand = new MvxCommand(() => Close(ModalResult.Cancel));

		// Log sending defaults to on; because the field starts false, the setter raises a change
		// notification.
		SendLog = true;

		Localize();
	}

	/// <summary>
	/// Each service property resolves its service on first access and caches it in its backing
	/// field.
	/// </summary>
	private QuadaDorApi QuadaDorApi => _quadaDorApi ??= CoreIoc.Provider.Resolve<QuadaDorApi>();
	private IApplicationInfo AppInfo => _appInfo ??= CoreIoc.Provider.Resolve<IApplicationInfo>();
	private IAppPaths AppPaths => _appPaths ??= CoreIoc.Provider.Resolve<IAppPaths>();
	private IDevice Device => _device ??= CoreIoc.Provider.Resolve<IDevice>();

	/// <summary>
	/// Hardware info comes from a provider and is cached in the same way.
	/// </summary>
	private IHardwareInfo HardwareInfo => _hardwareInfo ??= CoreIoc.Provider
		.Resolve<IHardwareInfoProvider>()
		.GetHardwareInfo();

	private ISnapProductManager SnapProductManager => _snapProductManager ??= CoreIoc.Provider.Resolve<ISnapProductManager>();

	public string TitleLabel
	{
		get => _titleLabel;
		private set
		{
			// The ordinal comparison skips the notification when the value is unchanged; the other
			// string setters follow the same pattern.
			if (string.Equals(_titleLabel, value, StringComparison.Ordinal))
			{
				return;
			}

			_titleLabel = value;

			RaisePropertyChanged(() => TitleLabel);
		}
	}

	public string EmailTitle
	{
		get => _emailTitle;
		private set
		{
			if (string.Equals(_emailTitle, value, StringComparison.Ordinal))
			{
				return;
			}

			_emailTitle = value;

			RaisePropertyChanged(() => EmailTitle);
		}
	}

	public string EmailText
	{
		get => _emailText;
		set
		{
			if (string.Equals(_emailText, value, StringComparison.Ordinal))
			{
				return;
			}

			_emailText = value;

			RaisePropertyChanged(() => EmailText);
		}
	}

	public string FeedbackTitle
	{
		get => _feedbackTitle;
		private set
		{
			if (string.Equals(_feedbackTitle, value, StringComparison.Ordinal))
			{
				return;
			}

			_feedbackTitle = value;

			RaisePropertyChanged(() => FeedbackTitle);
		}
	}

	public string FeedbackText
	{
		get => _feedbackText;
		set
		{
			if (string.Equals(_feedbackText, value, StringComparison.Ordinal))
			{
				return;
			}

			_feedbackText = value;

			// These derived properties depend on the text length, so they are notified together
			// with FeedbackText.
			RaisePropertyChanged(() => FeedbackCharactersText);
			RaisePropertyChanged(() => ShowFeedbackCharacterCount);
			RaisePropertyChanged(() => FeedbackText);

			SendCommand.RaiseCanExecuteChanged();
		}
	}

	/// <summary>
	/// The order flips for right-to-left layout: 12 characters gives "(12/5000)" left-to-right and
	/// "(5000/12)" otherwise; null text counts as 0.
	/// </summary>
	public string FeedbackCharactersText =>
		SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.LeftToRight ?
			$"({_feedbackText?.Length ?? 0}/{MaxFeedbackCharacters})" :
			$"({MaxFeedbackCharacters}/{_feedbackText?.Length ?? 0})";

	public string SendLogTitle
	{
		get => _sendLogTitle;
		private set
		{
			if (string.Equals(_sendLogTitle, value, StringComparison.Ordinal))
			{
				return;
			}

			_sendLogTitle = value;

			RaisePropertyChanged(() => SendLogTitle);
		}
	}

	public bool SendLog
	{
		get => _sendLog;
		set
		{
			if (_sendLog == value)
			{
				return;
			}

			_sendLog = value;

			RaisePropertyChanged(() => SendLog);
		}
	}

	public string SendLabel
	{
		get => _sendLabel;
		private set
		{
			if (string.Equals(_sendLabel, value, StringComparison.Ordinal))
			{
				return;
			}

			_sendLabel = value;

			RaisePropertyChanged(() => SendLabel);
		}
	}

	public string CancelLabel
	{
		get => _cancelLabel;
		private set
		{
			if (string.Equals(_cancelLabel, value, StringComparison.Ordinal))
			{
				return;
			}

			_cancelLabel = value;

			RaisePropertyChanged(() => CancelLabel);
		}
	}

	public IMvxCommand SendCommand { get; }

	public IMvxCommand CancelCommand { get; }

	public bool SendingInProgress
	{
		get => _sendingInProgress;
		private set
		{
			if (_sendingInProgress == value)
			{
				return;
			}

			_sendingInProgress = value;

			RaisePropertyChanged(() => SendingInProgress);

			// Both commands re-query their can-execute state whenever the busy state changes.
			SendCommand.RaiseCanExecuteChanged();
			CancelCommand.RaiseCanExecuteChanged();
		}
	}

	public string SendStatusText
	{
		get => _sendStatusText;
		private set
		{
			if (string.Equals(_sendStatusText, value, StringComparison.Ordinal))
			{
				return;
			}

			_sendStatusText = value;

			RaisePropertyChanged(() => SendStatusText);
		}
	}

	public bool ShowSendCompleteStatus
	{
		get => _showSendCompleteStatus;
		private set => SetProperty(ref _showSendCompleteStatus, value);
	}

	public bool ShowSpinner
	{
		get => _showSpinner;
		private set => SetProperty(ref _showSpinner, value);
	}

	public bool ShowFeedbackCharacterCount => (_feedbackText?.Length ?? 0) >= ShowFeedbackCharactersRemainingCount;

	/// <summary>
	/// Fixed email length limit exposed to the view.
	/// </summary>
	public int MaxEmailLength => 100;

	public int MaxFeedbackLength => MaxFeedbackCharacters;

	/// <summary>
	/// Reassigns every label from Strings; the setters notify only for changed values, so calling
	/// this after a locale change refreshes the view.
	/// </summary>
	public void Localize()
	{
		TitleLabel = Strings.SendFeedback;
		EmailTitle = Strings.EmailOptional;
		FeedbackTitle = Strings.AppFeedbackTitle;
		SendLogTitle = Strings.IncludeLogFile;
		SendLabel = Strings.Send;
		CancelLabel = Strings.GenericCancel;
	}
}
