namespace Briteza.Atlas.Interfaces
{
	/// <summary>
	/// Shows a notice by string key, such as the BritezaAtlasStringKeys values. formatParams fill
	/// the text.
	/// </summary>
	public interface IBritezaAtlasNotificationService
	{
		void ShowNotification(string notificationTextKey, params object[] formatParams);
	}
}
