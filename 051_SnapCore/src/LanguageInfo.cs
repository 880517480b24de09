/*
 * Produces human-readable language names. The provider briefly sets the thread's UI culture to the
 * display culture, reads the target culture's DisplayName, then puts the previous culture back.
 * LanguageInfo normalizes its key with ConformToIso. It answers the neutral language-model key
 * with a localized string and sends every other key to a provider. That provider is resolved from
 * the IoC container on first use and cached in a static field that all instances share.
 */
using System;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using Snap.Core.Services;

namespace Snap.Core
{
	public class LanguageDisplayNameProvider : ILanguageDisplayNameProvider
	{
		public string GetDisplayNameForTargetLanguage(string targetLanguage, string displayLanguage)
		{
			// An empty target gives an empty string. An empty display tag, or a tag either lookup
			// cannot turn into a culture, gives back the raw target tag.
			if (string.IsNullOrEmpty(targetLanguage))
				return "";

			if (string.IsNullOrEmpty(displayLanguage))
				return targetLanguage;

			// targetLanguage is a language tag which identifies a language, e.g. "es" or "es-MX".
			var targetCulture = LanguageUtilities.TryGetCultureInfo(targetLanguage);
			if (targetCulture == null)
				return targetLanguage;

			// displayLanguage is a language tag which identifies a culture, e.g. "es" or "es-MX".
			var displayCulture = LanguageUtilities.TryGetCultureInfo(displayLanguage);
			if (displayCulture == null)
				return targetLanguage;

			var currentCulture = System.Globalization.CultureInfo.CurrentUICulture;
			// Switches only when the names differ ordinally, so "es-MX" and "es-mx" count as
			// different. A null current culture also causes the switch.
			if (!(currentCulture?.Name.Equals(displayCulture.Name, StringComparison.Ordinal) ?? false))
				System.Globalization.CultureInfo.CurrentUICulture = displayCulture;

			// DisplayName is read while the display culture is the UI culture.
			var name = targetCulture.DisplayName;

			System.Globalization.CultureInfo.CurrentUICulture = currentCulture;

			return name;
		}
	}

	public class LanguageInfo
	{
		/// <summary>
		/// Static, so all instances share one resolved provider.
		/// </summary>
		private static ILanguageDisplayNameProvider _displayNameProvider;

		public LanguageInfo(string languageKey, LanguageSupport supports = LanguageSupport.All)
		{
			IsoLanguageKey = LanguageUtilities.ConformToIso(languageKey);
			Supports = supports;
		}

		private static ILanguageDisplayNameProvider DisplayNameProvider => _displayNameProvider ?? (_displayNameProvider = CoreIoc.Provider.Resolve<ILanguageDisplayNameProvider>());

		public string IsoLanguageKey { get; }
		public LanguageSupport Supports { get; set; }

		public string GetDisplayNameForTargetLanguage()
		{
			return GetDisplayNameForLanguage(IsoLanguageKey);
		}

		public string GetDisplayNameForLanguage(string language)
		{
			// Checks the instance's own key, not the argument, so a neutral instance ignores the
			// requested display language.
			if (string.Equals(IsoLanguageKey, NeutralLanguageModel.NeutralLanguageModelName, StringComparison.OrdinalIgnoreCase))
				return Strings.NeutralLanguageName;

			return DisplayNameProvider.GetDisplayNameForTargetLanguage(IsoLanguageKey, language);
		}
	}
}
