/*
 * Implements the wizard page where the user picks a local page-bundle file and sees why it cannot
 * be imported. The view supplies a stream factory through ImportFileStreamProvider. Setting it
 * clears any earlier validation result, and the outcome of checking the file arrives later through
 * SetFileError. Both entry points, and Localize, recompute NextEnabled synchronously and then
 * start UpdateErrorText without awaiting it, passing the logger to FireAndForget. Next is enabled
 * only when a file is chosen and its result is Valid. A newer-version result can look up the
 * latest app version before choosing a message, so the texts may change after the call has
 * returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using static Snap.Core.EntityModel.PageSetUtilities;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.Editor.Page
{
	public class ImportPagesLocalViewModel : WizardPageViewModelBase
	{
		private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<ImportPagesLocalViewModel>>();

		/// <summary>
		/// Factory for the chosen file's stream. Null means no file is picked yet, which shows the
		/// instruction text and keeps Next disabled.
		/// </summary>
		private Func<Stream>? _importFileStreamProvider;

		/// <summary>
		/// Reset to Valid each time a new provider is set, so an error from the previous file is
		/// not shown against the new one.
		/// </summary>
		private PageSetVersionValidationResult _validationResult;

		private string? _errorText;

		private string? _instructionText;

		private string? _importFilePath;

		private bool _showDownloadLatestVersionOfSnapButton;

		private string? _downloadLatestVersionOfSnapText;

		public IEnumerable<string> FileExtensions { get; }

		public string? ErrorText
		{
			get
			{
				return _errorText;
			}
			private set
			{
				// Ordinal comparison means only an actual text change raises a notification.
				// Setting the same string again is silent.
				if (!string.Equals(_errorText, value, StringComparison.Ordinal))
				{
					_errorText = value;
					RaisePropertyChanged(nameof(ErrorText));
				}
			}
		}

		public string? InstructionText
		{
			get
			{
				return _instructionText;
			}
			private set
			{
				if (!string.Equals(_instructionText, value, StringComparison.Ordinal))
				{
					_instructionText = value;
					RaisePropertyChanged(nameof(InstructionText));
				}
			}
		}

		public string ImportFilePath
		{
			get
			{
				return _importFilePath;
			}
			set
			{
				if (!string.Equals(_importFilePath, value, StringComparison.Ordinal))
				{
					_importFilePath = value;
					RaisePropertyChanged(nameof(ImportFilePath));
				}
			}
		}

		public bool ShowDownloadLatestVersionOfSnapButton
		{
			get
			{
				return _showDownloadLatestVersionOfSnapButton;
			}
			private set
			{
				if (_showDownloadLatestVersionOfSnapButton != value)
				{
					_showDownloadLatestVersionOfSnapButton = value;
					RaisePropertyChanged(nameof(ShowDownloadLatestVersionOfSnapButton));
				}
			}
		}

		public string? DownloadLatestVersionOfSnapText
		{
			get
			{
				return _downloadLatestVersionOfSnapText;
			}
			private set
			{
				if (!string.Equals(_downloadLatestVersionOfSnapText, value, StringComparison.Ordinal))
				{
					_downloadLatestVersionOfSnapText = value;
					RaisePropertyChanged(nameof(DownloadLatestVersionOfSnapText));
				}
			}
		}

		public IMvxCommand DownloadSnapCommand { get; }

		public Func<Stream>? ImportFileStreamProvider
		{
			get
			{
				return _importFileStreamProvider;
			}
			set
			{
				_importFileStreamProvider = value;
				RaisePropertyChanged(nameof(ImportFileStreamProvider));
				// Only this setter clears the download button. SetFileError leaves it as it is
				// until UpdateErrorText sets it again.
				_validationResult = PageSetVersionValidationResult.Valid;
				ShowDownloadLatestVersionOfSnapButton = false;
				UpdateNextEnabled();
				// Not awaited. In the NewerVersion case ErrorText and the button can be set after
				// this setter has returned.
				UpdateErrorText().FireAndForget(_logger);
			}
		}

		public ImportPagesLocalViewModel(IEnumerable<string> fileExtensions)
			: base("ImportPagesLocalTitle", isLastPage: false)
		{
			FileExtensions = fileExtensions;
			// With concurrent executions disallowed, repeated taps during a running update request
			// do not start a second one.
			DownloadSnapCommand = new MvxAsyncCommand(() => CoreIoc.Provider.Resolve<SnapViewModel>().HandleAppUpdateRequestAsync(), null, allowConcurrentExecutions: false);
		}

		/// <summary>
		/// Intended for after the chosen file has been checked. If no provider is set, Next stays
		/// off and the instruction text is still shown, whatever the result.
		/// </summary>
		public void SetFileError(PageSetVersionValidationResult validationResult)
		{
			_validationResult = validationResult;
			UpdateNextEnabled();
			UpdateErrorText().FireAndForget(_logger);
		}

		public override void Localize()
		{
			base.Localize();
			DownloadLatestVersionOfSnapText = Strings.DownloadLatestSnap;
			UpdateErrorText().FireAndForget(_logger);
		}

		private void UpdateNextEnabled()
		{
			// Example: a provider is set and the result is Invalid, so NextEnabled is false.
			// Setting a new provider resets the result to Valid, so NextEnabled becomes true.
			NextEnabled = _importFileStreamProvider != null && _validationResult == PageSetVersionValidationResult.Valid;
		}

		private async Task UpdateErrorText()
		{
			if (_importFileStreamProvider != null)
			{
				// The instruction to select a file is hidden once a file is chosen. Only one of
				// instruction and error is meant to be visible.
				InstructionText = null;
				switch (_validationResult)
				{
				case PageSetVersionValidationResult.Valid:
					ErrorText = null;
					break;
				case PageSetVersionValidationResult.Invalid:
					ErrorText = Strings.ImportPageBundleCorruptFileError;
					break;
				case PageSetVersionValidationResult.NewerVersion:
					// Stays null when no update service is registered.
					Version? value = null;
					if (CoreIoc.Provider.TryResolve<IAppUpdateService>(out var target))
					{
						value = await target.GetLatestVersionAsync();
					}
					// An unknown latest version is treated like an installable one. Example: no
					// service, so value is null and the store or manual-update message is used. A
					// version the device cannot install leads to the deprecated-device warning.
					if (!(value != null) || BritezaDeviceHelper.CanUpdateDevice(value))
					{
						// Store availability decides between offering the download button and a
						// warning to update another way.
						if (CoreIoc.Provider.Resolve<Snap.Core.ProductManagement.Snap.SnapAppStore>().CanShowStore)
						{
							ErrorText = string.Format(Strings.ImportPackageNewVersionRequiredFormat, Strings.PageBundle);
							ShowDownloadLatestVersionOfSnapButton = true;
						}
						else
						{
							ErrorText = string.Format(Strings.UpdateWithoutAppStoreWarning, System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Strings.PageBundle));
						}
					}
					else
					{
						ErrorText = string.Format(Strings.DeprecatedDeviceWarning, System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Strings.PageBundle));
					}
					break;
				}
			}
			else
			{
				// No file chosen: prompt with the expected extension and clear any error.
				InstructionText = string.Format(Strings.SelectPageBundleFileFormat, LocalUserService.PageBundleFileExtension);
				ErrorText = null;
			}
		}
	}
}
