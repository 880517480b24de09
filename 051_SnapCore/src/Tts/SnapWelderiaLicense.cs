/*
 * Lazily builds a shared WelderiaLicense with zero user id and password on the first Instance
 * read, then returns that value.
 */
using Briteza.Tts.Welderia;

namespace Snap.Core.Tts
{
	public class SnapWelderiaLicense
	{
		public static WelderiaLicense Instance {
			get {
				if(_instance == null)
				{
					_instance = new WelderiaLicense
					{
						UserId = 0,
						Password = 0,
						License = "WELDERIA_LICENSE_PLACEHOLDER"
					};
				}

				return _instance.Value;
			}
		}

		private static WelderiaLicense? _instance = null;
	}
}
