/*
 * Logs in to the account service and keeps a login token fresh. GetLoginToken returns a token
 * holding the password and the service's login reply. It returns null when either credential is
 * empty or the service returns nothing. RefreshLoginTokenIfNecessary reuses a token that has
 * enough time left and otherwise logs in again with that token's saved credentials.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Snap.Core.Common
{
	public sealed class QuadaDorLoginHelper
	{
		private readonly ILogger _logger;

		public QuadaDorLoginHelper(ILogger<QuadaDorLoginHelper> logger)
		{
			_logger = logger;
		}

		public async Task<QuadaDorLoginToken> GetLoginToken(
			string usernameOrEmail,
			string password,
			QuadaDorApi quadaDorApi,
			CancellationToken cancellationToken = default)
		{
			if(!string.IsNullOrEmpty(usernameOrEmail) && !string.IsNullOrEmpty(password))
			{
				var loginInfo = await quadaDorApi.UserLoginAsync(usernameOrEmail, password, cancellationToken);

				if(loginInfo != null)
				{
					_logger.LogInformation("Logged in to myTD");
					// The new token stores the email from the service's reply rather than the name
					// the caller typed, so later refreshes log in by email.
					return new QuadaDorLoginToken(loginInfo.Email, password, loginInfo);
				}
			}

			return null;
		}

		public Task<QuadaDorLoginToken> RefreshLoginTokenIfNecessary(
			QuadaDorLoginToken loginToken,
			TimeSpan minimumExpirationTime,
			QuadaDorApi quadaDorApi,
			CancellationToken cancellationToken = default)
		{
			if(loginToken == null)
			{
				throw new ArgumentNullException(nameof(loginToken));
			}

			// Example: with 30 minutes left and a 5-minute minimum, the same token is returned.
			// With 3 minutes left, or after expiry, a new login runs, and its result may be null.
			if(loginToken.IsLoggedIn && loginToken.TimeUntilExpiration > minimumExpirationTime)
			{
				return Task.FromResult(loginToken);
			}

			_logger.LogInformation("Refreshing myTD login token");
			return GetLoginToken(loginToken.UsernameOrEmail, loginToken.Password, quadaDorApi, cancellationToken);
		}
	}
}
