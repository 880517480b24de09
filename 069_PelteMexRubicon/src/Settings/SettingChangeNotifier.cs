/*
 * Publishes a batch of changed settings, given as a string-to-string dictionary and wrapped in a
 * UserSettingsChangedMessage, through the SettingChanged channel of the injected settings
 * provider.
 */
using System.Collections.Generic;
using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Settings
{
	[RubiconObjectProxyable]
	public class SettingChangeNotifier
	{
		private readonly IUserSettingsProvider _provider;

		public SettingChangeNotifier(IUserSettingsProvider provider)
		{
			_provider = provider;
		}

		public void RaiseSettingsChanged(IDictionary<string, string> changes)
		{
			_provider.SettingChanged.Publish(new UserSettingsChangedMessage(changes));
		}
	}
}
