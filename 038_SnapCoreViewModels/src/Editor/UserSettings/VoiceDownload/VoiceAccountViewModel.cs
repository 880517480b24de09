/*
 * Shows one voice service account: its image, localized name and description, a login or logout
 * label, a status line and a command that opens the credentials UI through the delegate. The
 * constructor starts a background read of the credentials stored under the key and asks the
 * delegate for their state. Every outcome passes through Refresh, which stores the credentials and
 * status, updates the display strings and re-evaluates the command. Running the command lets the
 * delegate present credentials, then saves them on login or removes them on logout. One
 * CancellationTokenSource, cancelled in Dispose, is handed to every delegate call.
 */
using Snap.Core.Common;
using Snap.Core.Locale;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Snap.Services.TobiiCloud;
using System;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

public partial class VoiceAccountViewModel : SnapViewModelBase, IDisposable, ILocalizable
{
	private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<VoiceAccountViewModel>>();

	private readonly ICredentialsDelegate _delegate;

	private readonly string _key;

	private readonly ICredentialsStore _store;

	/// <summary>
	/// Token source for all delegate calls; Dispose cancels it, ending a pending initialization or
	/// credentials dialog.
	/// </summary>
	private readonly CancellationTokenSource _tcs;

	/// <summary>
	/// Last credentials and status set by Refresh; DoPresentCredentials passes them to the delegate
	/// and saves them, and CanDoPresentCredentials reads the status.
	/// </summary>
	private Credentials? _credentials;

	private CredentialsStatus _status;

	private IBritezaImage _accountImage;

	private string _accountName;

	private string _accountDescription;

	private string _accountState;

	private IMvxAsyncCommand _presentCredentialsCommand;

	private bool _loading;

	private string _accountStatusString;

	private bool _showAccountStatus;

	private string _moreInfoString;

	public IBritezaImage AccountImage
	{
		get => _accountImage;
		private set
		{
			if (Equals(_accountImage, value))
			{
				return;
			}

			_accountImage = value;
			RaisePropertyChanged(nameof(AccountImage));
		}
	}

	public string AccountName
	{
		get => _accountName;
		private set
		{
			if (string.Equals(_accountName, value, StringComparison.Ordinal))
			{
				return;
			}

			_accountName = value;
			RaisePropertyChanged(nameof(AccountName));
		}
	}

	public string AccountDescription
	{
		get => _accountDescription;
		private set
		{
			if (string.Equals(_accountDescription, value, StringComparison.Ordinal))
			{
				return;
			}

			_accountDescription = value;
			RaisePropertyChanged(nameof(AccountDescription));
		}
	}

	public string AccountState
	{
		get => _accountState;
		private set
		{
			if (string.Equals(_accountState, value, StringComparison.Ordinal))
			{
				return;
			}

			_accountState = value;
			RaisePropertyChanged(nameof(AccountState));
		}
	}

	public IMvxAsyncCommand PresentCredentialsCommand
	{
		get => _presentCredentialsCommand;
		private set
		{
			if (Equals(_presentCredentialsCommand, value))
			{
				return;
			}

			_presentCredentialsCommand = value;
			RaisePropertyChanged(nameof(PresentCredentialsCommand));
		}
	}

	public bool Loading
	{
		get => _loading;
		private set
		{
			if (_loading == value)
			{
				return;
			}

			_loading = value;
			RaisePropertyChanged(nameof(Loading));
		}
	}

	public string AccountStatusString
	{
		get => _accountStatusString;
		private set
		{
			if (string.Equals(_accountStatusString, value, StringComparison.Ordinal))
			{
				return;
			}

			_accountStatusString = value;
			RaisePropertyChanged(nameof(AccountStatusString));
		}
	}


	public bool ShowAccountStatus
	{
		get => _showAccountStatus;
		private set
		{
			if (_showAccountStatus == value)
			{
				return;
			}

			_showAccountStatus = value;
			// ShowMoreInfo is derived from ShowAccountStatus, so its change is raised here too.
			RaisePropertyChanged(nameof(ShowMoreInfo));
			RaisePropertyChanged(nameof(ShowAccountStatus));
		}
	}

	public string MoreInfoString
	{
		get => _moreInfoString;
		private set
		{
			if (string.Equals(_moreInfoString, value, StringComparison.Ordinal))
			{
				return;
			}

			_moreInfoString = value;
			RaisePropertyChanged(nameof(MoreInfoString));
		}
	}

	public IMvxCommand? MoreInfoCommand { get; }

	/// <summary>
	/// False when no more-info command was given, or while the status line is shown.
	/// </summary>
	public bool ShowMoreInfo => MoreInfoCommand != null && !ShowAccountStatus;

	/// <summary>
	/// LocaleKey for the name of the account. This should only be used for Localization. Use 
	/// <see cref="AccountName"/> for all other purposes.
	/// </summary>
	private string AccountNameKey { get; }

	/// <summary>
	/// LocaleKey for the description of the account. This should only be used for Localization. Use 
	/// <see cref="AccountDescription"/> for all other purposes.
	/// </summary>
	private string AccountDescriptionKey { get; }

	public VoiceAccountViewModel(ICredentialsStore credentialsStore, string credentialsKey, ICredentialsDelegate credentialsDelegate,
		IBritezaImage accountImage, string? accountNameKey, string? accountDescriptionKey, IMvxCommand? moreInfoCommand)
	{
		_store = credentialsStore ?? throw new ArgumentNullException(nameof(credentialsStore));
		_key = credentialsKey ?? throw new ArgumentNullException(nameof(credentialsKey));
		_delegate = credentialsDelegate ?? throw new ArgumentNullException(nameof(credentialsDelegate));

		MoreInfoCommand = moreInfoCommand;

		AccountImage = accountImage ?? throw new ArgumentNullException(nameof(accountImage));
		AccountNameKey = accountNameKey ?? "";
		AccountDescriptionKey = accountDescriptionKey ?? "";

		_tcs = new CancellationTokenSource();

		// The can-execute check reads _status, so Refresh raises RaiseCanExecuteChanged after each
		// status change.
		PresentCredentialsCommand = new MvxAsyncCommand(DoPresentCredentials, CanDoPresentCredentials);

		Localize();

		// Status area starts visible while InitializeAccount runs; Refresh then sets it from the
		// real status.
		ShowAccountStatus = true;

		// Started without awaiting, so the constructor returns before the account state is known.
		InitializeAccount().FireAndForget(_logger);
	}

	public void Dispose()
	{
		_tcs.Cancel();
		_tcs.Dispose();

		GC.SuppressFinalize(this);
	}

	public void Localize()
	{
		AccountName = AccountNameKey.Localize();
		AccountDescription = AccountDescriptionKey.Localize();
		MoreInfoString = Strings.LearnMore;
	}

	private async Task InitializeAccount()
	{
		Loading = true;
		// Default result: missing stored credentials or a failing delegate call, cancellation from
		// Dispose included, leaves the account shown as logged out.
		var credentialsState = new CredentialsState { Status = CredentialsStatus.LoggedOut };
		try
		{
			if (_store.TryReadCredentials(_key, out Credentials? state))
			{
				credentialsState = await _delegate.GetCredentialsState(state, _tcs.Token);
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Failed to initialize account credentials.");
		}
		finally
		{
			// Runs on every path, so the display and Loading are always reset after the attempt.
			Refresh(credentialsState);
			Loading = false;
		}
	}

	private async Task DoPresentCredentials()
	{
		CredentialsState state = await _delegate.PresentCredentials(_credentials, _tcs.Token);
		// Refresh runs first so _credentials holds the credentials just returned before they are
		// written; an Error status leaves the store untouched.
		Refresh(state);

		if (state.Status == CredentialsStatus.LoggedIn)
		{
			_store.TryWriteCredentials(_key, _credentials!);
		}
		else if (state.Status == CredentialsStatus.LoggedOut)
		{
			_store.TryRemoveCredentials(_key);
		}
	}

	private bool CanDoPresentCredentials()
	{
		// Usable in every non-error status; in Error only when the delegate logs out on error.
		if (_status != CredentialsStatus.Error)
		{
			return true;
		}

		return _delegate.LogoutOnError;
	}

	private void Refresh(CredentialsState state)
	{
		_credentials = state.Credentials;
		_status = state.Status;

		// AccountState is the command label: Logout when logged in, Login when logged out, and in
		// Error it follows LogoutOnError, matching CanDoPresentCredentials. Statuses not listed
		// leave the display fields as they were.
		switch (_status)
		{
			case CredentialsStatus.LoggedIn:
				AccountState = Strings.Logout;
				AccountStatusString = GetLoggedInAccountStatusString(state.Credentials!);
				ShowAccountStatus = true;
				break;
			case CredentialsStatus.LoggedOut:
				AccountState = Strings.Login;
				AccountStatusString = "";
				ShowAccountStatus = false;
				break;
			case CredentialsStatus.Error:
				AccountState = _delegate.LogoutOnError ? Strings.Logout : Strings.Login;
				AccountStatusString = state.ErrorMessage!;
				ShowAccountStatus = true;
				break;
		}

		PresentCredentialsCommand.RaiseCanExecuteChanged();
	}

	private string GetLoggedInAccountStatusString(Credentials credentials)
	{
		// One specific account name key, compared ignoring case, gets a format with the used-token
		// percentage before the username; every other account shows only the username.
		if (AccountNameKey.Equals("ElevenLabsAccountDisplayName", StringComparison.OrdinalIgnoreCase))
		{
			return string.Format(
				Strings.OnlineVoiceVendorLoginInfoFormat,
				CalculateUsedTokensPercentage(credentials.TokenCount, credentials.TokenLimit),
				credentials.Username);
		}
		return string.Format(Strings.VoiceAccountLoginInfoFormat, credentials.Username);
	}

	/// <summary>
	/// Used share of the token limit in whole percent. A missing count or limit, or a limit of 0,
	/// gives 0.
	/// </summary>
	private static int CalculateUsedTokensPercentage(double? tokenCount, double? tokenLimit)
	{
		if (tokenCount is not { } count || tokenLimit is not { } limit || limit <= 0)
			return 0;

		// E.g. 250 of 1000 tokens gives 25. Math.Round rounds halves to even by default, so 12.5
		// gives 12 and 13.5 gives 14.
		return (int)Math.Round(count / limit * 100);
	}
}
