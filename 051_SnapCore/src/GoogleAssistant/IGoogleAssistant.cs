using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Snap.Core.GoogleAuthorization;

namespace Snap.Core.GoogleAssistant
{
	/// <summary>
	/// Sends a typed command to the Google Assistant of the user's account and speaks the answer.
	/// </summary>
	public interface IGoogleAssistant
	{
		Task SendCommandAsync(GoogleAuthorizer authorizer, string command, CultureInfo cultureInfo);

		/// <summary>
		/// False for languages the Assistant does not support.
		/// </summary>
		Task<bool> IsLanguageSupportedAsync(CultureInfo cultureInfo, HttpClient client);
	}
}
