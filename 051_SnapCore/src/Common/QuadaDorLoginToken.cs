/*
 * Holds a user's credentials together with the latest login reply. IsLoggedIn and
 * TimeUntilExpiration compare that reply's expiry with the current UTC time.
 */
namespace Snap.Core.Common
{
	using System;

	public class QuadaDorLoginToken
	{
		public QuadaDorLoginToken(string usernameOrEmail, string password, UserLoginInfo latestLoginInfo = null)
		{
			UsernameOrEmail = usernameOrEmail;
			Password = password;
			LatestLoginInfo = latestLoginInfo;
		}

		public string UsernameOrEmail { get; }
		public string Password { get; }
		public UserLoginInfo LatestLoginInfo { get; }

		public bool IsLoggedIn => LatestLoginInfo != null && LatestLoginInfo.ExpiresOn > DateTime.UtcNow;

		/// <summary>
		/// Zero when there is no login info, and negative once the expiry has passed. For example,
		/// an expiry at 10:00 checked at 10:05 gives minus five minutes.
		/// </summary>
		public TimeSpan TimeUntilExpiration => LatestLoginInfo?.ExpiresOn - DateTime.UtcNow ?? default;
	}
}
