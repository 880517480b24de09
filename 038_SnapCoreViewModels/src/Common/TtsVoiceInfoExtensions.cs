using System;
using System.Collections.Generic;
using Briteza.LanguageModel.Core;
using MvvmCross.Converters;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Converters;
using Briteza.Tts;

namespace Snap.Core.ViewModels.Common;

public static class TtsVoiceInfoExtensions
{
    /// <summary>
    /// Passes the voice's own fields through unchanged; the overload below decides which parts are
    /// left out.
    /// </summary>
    public static string GetDescriptionText(this TtsVoiceInfo voiceInfo) => GetDescriptionText(
        voiceInfo.Age,
        voiceInfo.Gender,
        voiceInfo.EngineUid,
        voiceInfo.Language
    );

    /// <summary>
    ///     Formats the voice's age, gender and language in a way that we display it in the context of the voice
    ///     to the user. If any of those properties are not present/unknown, they will be omitted
    /// </summary>
    public static string GetDescriptionText(VoiceAge age, VoiceGender gender, string engineId,
        string languageCode)
    {
        var language = GetLanguageText(languageCode);
        var genderText = GetGenderDisplayText(gender);
        var ageText = GetAgeDisplayText(age);

        // Try to find the TTS engine that it is probably belonging to and get its display name
        var engine = CoreIoc.Provider.Resolve<ITtsMngr>()?.GetEngine(engineId);
        // A missing manager, an unknown engine id or an engine without info all give an empty
        // name, so the engine part is dropped.
        var engineName = engine?.Info?.DisplayName ?? "";

            string descriptionText = "";
        List<string> textElements = new();
        if (!string.IsNullOrEmpty(language))
        {
            textElements.Add(language);
        }

        if (!string.IsNullOrEmpty(genderText))
        {
            textElements.Add(genderText);
        }

        if (!string.IsNullOrEmpty(ageText))
        {
            textElements.Add(ageText);
        }

        if (!string.IsNullOrEmpty(engineName))
        {
            textElements.Add(engineName);
        }

        // Joins the parts with ", " and no trailing separator, e.g. language, gender and engine
        // alone give "language, gender, engine". With no parts the result is the empty string.
        var count = textElements.Count;
        if (count > 0) 
        { 
            for (int i = 0; i < count - 1; i++)
            { 
                descriptionText += textElements[i] + ", ";
            }
            descriptionText += textElements[count - 1];
        }

        return descriptionText;
    }

    private static string GetLanguageText(string languageCode)
    {
        // We have to do this conversion ourselves here
        var culture = languageCode.TryGetCultureInfo(true);

        // If we don't have a match, then the best we can return is hte raw language code
        if (culture == null)
        {
            // Falls back to the raw code so the language still shows up in the description.
            return languageCode;
        }


        var service = CoreIoc.Provider.Resolve<ILanguageDisplayNameProvider>();
        // The display name is requested for the app's current UI culture.
        return service.GetDisplayNameForTargetLanguage(culture.Name, Strings.Culture.Name);
    }

    private static string GetAgeDisplayText(VoiceAge age)
    {
        var converter = CoreIoc.Provider.Resolve<IValueConverterLookup>().Find(typeof(VoiceAge).Name) as IMvxValueConverter;
        var result = age.ToString();
        // Unknown becomes empty so the caller omits it; without a registered converter the enum
        // name is shown as it is.
        if (age == VoiceAge.Unknown)
        {
            result = string.Empty;
        }
        else if (converter != null)
        {
            // A converter result that is not a string turns into null, which the caller also
            // treats as absent.
            result = converter.Convert(age, typeof(string), ValueConverterOption.Name, Strings.Culture) as string;
        }

        return result;
    }

    private static string GetGenderDisplayText(VoiceGender gender)
    {
        var converter = CoreIoc.Provider.Resolve<IValueConverterLookup>().Find(typeof(VoiceGender).Name) as IMvxValueConverter;
        var result = gender.ToString();
        if (gender == VoiceGender.Unknown)
        {
            result = string.Empty;
        }
        else if (converter != null)
        {
            result = converter.Convert(gender, typeof(string), ValueConverterOption.Name, Strings.Culture) as string;
        }

        return result;
    }

    public static bool IsElevenLabsVoice(this TtsVoiceInfo info)
    {
        // Null info gives false, and the engine uid matches in any letter casing.
        return info != null &&
               string.Equals(
                   info.EngineUid,
                   "3639BEDB-E939-44CB-9A5B-558CCA3A1439",
                   StringComparison.OrdinalIgnoreCase
               );
    }
}
