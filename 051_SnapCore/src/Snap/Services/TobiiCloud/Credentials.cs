/*
 * Plain settable holder for a username, password and two optional token numbers.
 */
namespace Snap.Services.TobiiCloud
{
	public class Credentials
	{
		public string Username { get; set; }
		public string Password { get; set; }
		public double? TokenCount { get; set; }
		public double? TokenLimit { get; set; }
	}
}
