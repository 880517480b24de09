/*
 * Keeps per-language settings in a dictionary that Newtonsoft serializes, keyed by the language
 * code after it passes through LanguageUtilities.ConformToIso. Reading a language with no entry
 * adds a copy of that language's cached default, so getters can change the dictionary and trigger
 * a save. Setters add any missing entry without saving, assign the value, then save once. Saving
 * goes through the attached PageSetProperties, so changes stay in memory until
 * __InternalSetPageSetProperties or DeepCopy attaches one.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.EntityModel
{
	public class LanguageSettingsCollection
	{
		[JsonProperty]
		private Dictionary<string, LanguageSettings> LanguageSettingsDictionary { get; } = new Dictionary<string, LanguageSettings>();

		[JsonIgnore]
		private PageSetProperties PageSetProperties { get; set; }

		[JsonIgnore]
		public IEnumerable<string> Languages => LanguageSettingsDictionary.Keys;

		/// <summary>
		/// Attaches the owner whose Save runs after each change; while it is null, the
		/// null-conditional calls skip persisting.
		/// </summary>
		public void __InternalSetPageSetProperties(PageSetProperties pageSetProperties)
		{
			PageSetProperties = pageSetProperties;
		}

		public int GetAutomorphModel(string language)
		{
			return TryGetOrAdd(language).AutomorphModel;
		}

		public void SetAutomorphModel(string language, int model)
		{
			// Passing false stops the add from saving, so the change is saved once, on the next
			// line, after the new value is in place.
			TryGetOrAdd(language, false).AutomorphModel = model;
			PageSetProperties?.Save();
		}

		public bool GetAutomorphGrammarButtonsEnabled(string language)
		{
			return TryGetOrAdd(language).AutomorphGrammarButtons;
		}

		public void SetAutomorphGrammarButtonsEnabled(string language, bool enabled)
		{
			TryGetOrAdd(language, false).AutomorphGrammarButtons = enabled;
			PageSetProperties?.Save();
		}

		public bool GetFormContractionsEnabled(string language)
		{
			return TryGetOrAdd(language).FormContractions;
		}

		public void SetFormContractionsEnabled(string language, bool enabled)
		{
			TryGetOrAdd(language, false).FormContractions = enabled;
			PageSetProperties?.Save();
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach(KeyValuePair<string, LanguageSettings> entry in LanguageSettingsDictionary)
			{
				sb.AppendLine("Language: " + entry.Key);
				sb.AppendLine($"\t{nameof(LanguageSettings.AutomorphModel)} = {entry.Value.AutomorphModel}");
				sb.AppendLine($"\t{nameof(LanguageSettings.AutomorphGrammarButtons)} = {entry.Value.AutomorphGrammarButtons}");
				sb.AppendLine($"\t{nameof(LanguageSettings.FormContractions)} = {entry.Value.FormContractions}");
			}
			return sb.ToString();
		}

		public LanguageSettingsCollection DeepCopy(PageSetProperties pageSetProperties)
		{
			var result = new LanguageSettingsCollection();
			CopyMonitor.PerformCopy(this, result, context => {
				foreach (KeyValuePair<string, LanguageSettings> entry in LanguageSettingsDictionary)
				{
					result.LanguageSettingsDictionary.Add(entry.Key, entry.Value.DeepCopy());
				}
				// PageSetProperties is excluded from the copy so the copy never saves through this
				// instance's owner; the caller's owner is attached below instead.
				context.DontCopy(nameof(PageSetProperties));
			});
			result.__InternalSetPageSetProperties(pageSetProperties);
			return result;
		}

		/// <summary>
		/// Looks up the conformed code so stored keys and lookups share one form. On a miss it adds
		/// a default copy and saves when save is true.
		/// </summary>
		private LanguageSettings TryGetOrAdd(string language, bool save = true)
		{
			string isoLanguage = LanguageUtilities.ConformToIso(language);
			if (LanguageSettingsDictionary.TryGetValue(isoLanguage, out var result)) return result;
			// The copy matters because GetDefaultForLanguage hands back the cached shared
			// instance; editing it directly would change the default for every later lookup of
			// that language.
			result = LanguageSettings.GetDefaultForLanguage(isoLanguage).DeepCopy();
			LanguageSettingsDictionary.Add(isoLanguage, result);
			if (save) PageSetProperties?.Save();
			return result;
		}

		private class LanguageSettings
		{
			private static readonly Dictionary<string, LanguageSettings> _defaultsDictionary = new Dictionary<string, LanguageSettings>();

			/// <summary>
			/// Used only by DeepCopy, where CopyMonitor fills the three properties.
			/// </summary>
			private LanguageSettings() { }

			[JsonConstructor]
			public LanguageSettings(int automorphModel, bool automorphGrammarButtons, bool formContractions)
			{
				AutomorphModel = automorphModel;
				AutomorphGrammarButtons = automorphGrammarButtons;
				FormContractions = formContractions;
			}

			public int AutomorphModel { get; set; }
			public bool AutomorphGrammarButtons { get; set; }
			public bool FormContractions { get; set; }

			/// <summary>
			/// Asks the ILanguageService resolved from CoreIoc only on the first request for a
			/// language, then returns the same cached object on every later call, so callers must
			/// copy it before changing it.
			/// </summary>
			public static LanguageSettings GetDefaultForLanguage(string language)
			{
				if (_defaultsDictionary.TryGetValue(language, out var result)) return result;
				ILanguageService languageService = CoreIoc.Provider.Resolve<ILanguageService>();
				bool automorph = languageService.LanguageSupportsAutomorphing(language);
				bool formContractions = languageService.LanguageSupportsFormingContractions(language);
				// Grammar buttons default to on only for languages that support automorphing.
				result = new LanguageSettings(languageService.GetPreferredAutomorphModel(language), automorph, formContractions);
				_defaultsDictionary.Add(language, result);
				return result;
			}

			public LanguageSettings DeepCopy()
			{
				LanguageSettings result = new LanguageSettings();
				CopyMonitor.PerformCopy(this, result, context => {
					context.Copy(nameof(AutomorphModel));
					context.Copy(nameof(AutomorphGrammarButtons));
					context.Copy(nameof(FormContractions));
				});
				return result;
			}
		}
	}
}
