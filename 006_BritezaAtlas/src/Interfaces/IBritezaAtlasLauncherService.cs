/*
 * Starts an application by name with an argument string, or opens a URL.
 */
namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasLauncherService
	{
		void LaunchApplication(string name, string arguments);

		void LaunchUrl(string url);
	}
}
