/*
 * Rewrites the pronunciation of one word before speech by passing it through a chain of rules
 * declared as nested classes. The rule types are found once by reflection, instantiated on the
 * first word a context handles and ordered by Precedance. Each rule receives the previous rule's
 * output; null at the start means the original word. Each rule's PrepareOnce runs only for the
 * first word it sees, so its cached engine, language and range values stay fixed for that context
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Snap.Core.LanguageModel;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using Briteza.Tts;
using Briteza.Tts.Welderia;
using Briteza.Tts.Nuance;
using static Snap.Core.Ioc.CoreIoc;

namespace Snap.Core.EntityModel.PronunciationExceptions.Replacement {
  public class PronunciationReplacementContext {

    private static Tts.ISnapSas SasHelper = Provider.Resolve<Tts.ISnapSas>();

    /// <summary>
    /// Takes every nested type deriving from BasePronunciationRule; the abstract base is not its
    /// own subclass, so it is excluded. A new rule is added by declaring another nested subclass
    /// with a parameterless constructor.
    /// </summary>
    private static readonly List<Type> PronunciationRuleTypes =
      typeof(PronunciationReplacementContext).GetTypeInfo().DeclaredNestedTypes.
        Where((TypeInfo ti) => ti.IsSubclassOf(typeof(BasePronunciationRule))).
        Select((TypeInfo ti) => ti.AsType()).ToList();

    public static PronunciationReplacementContext Factory(IPronunciationExceptionCollection pronunciationExceptions, TtsVoiceInfo voiceInfo, PronunciationReplacementOrigination origination) {
      return new PronunciationReplacementContext {
        PronunciationExceptions = pronunciationExceptions,
        TtsVoiceInfo = voiceInfo,
        Origination = origination
      };
    }

    private IReadOnlyList<IPronunciationRule> _pronunciationRules;

    private IPronunciationExceptionCollection PronunciationExceptions { get; set; }

    private TtsVoiceInfo TtsVoiceInfo { get; set; }

    private PronunciationReplacementOrigination Origination { get; set; }

    /// <summary>
    /// Trace for "stim", with a non-character origination, an English IWelderiaEngine voice and no
    /// exceptions. Rule 0 returns "stim". Rule 1 leaves a multi-letter word alone. Rule 2 swaps in
    /// the phonetic form. Rule 3 keeps that form because the language is not hr. A new wrapper
    /// context is built per call, but the rules keep their prepared state.
    /// </summary>
    public string GetPronunciationForWord(IWordReplacerContext context) {
      CreateRules();
      string currentReplacement = null;
      PronunciationRuleReplacerContext replacerContext = new PronunciationRuleReplacerContext(this.PronunciationExceptions, TtsVoiceInfo, SasHelper, Origination, context);
      foreach (IPronunciationRule rule in _pronunciationRules) {
        currentReplacement = rule.GetPronunciationForWord(replacerContext, currentReplacement);
      }
      return currentReplacement;
    }

    /// <summary>
    /// Built once per instance and cached. OrderBy is a stable sort by Precedance.
    /// </summary>
    private void CreateRules() {
      IPronunciationRule Factory(Type t) { return (IPronunciationRule)Activator.CreateInstance(t); }
      if (_pronunciationRules == null) {
        _pronunciationRules = (from t in PronunciationRuleTypes select Factory(t))
          .OrderBy((r) => r.Precedance).ToList();
      }
    }

    private interface IPronunciationRule {
      int Precedance { get; }
      string GetPronunciationForWord(PronunciationRuleReplacerContext context, string currentReplacement);
    }

    /// <summary>
    /// Forwards Word, Sequence and WordPositionsInSequence to the caller's context and adds the
    /// exceptions, voice, speech helper and origination, so a rule reads everything through one
    /// object.
    /// </summary>
    private class PronunciationRuleReplacerContext : IWordReplacerContext {

      internal PronunciationRuleReplacerContext(
        IPronunciationExceptionCollection exceptions,
        TtsVoiceInfo voiceInfo,
        Tts.ISnapSas sas,
        PronunciationReplacementOrigination origination,
        IWordReplacerContext context
      ) {
        PronunciationExceptions = exceptions;
        TtsVoiceInfo = voiceInfo;
        Sas = sas;
        Origination = origination;
        Context = context;
      }

      private IWordReplacerContext Context { get; }

      public string Word => Context.Word;

      public IReadOnlyList<WordTokenSequence> Sequence => Context.Sequence;

      public IPronunciationExceptionCollection PronunciationExceptions { get; }

      public TtsVoiceInfo TtsVoiceInfo { get; }

      public PronunciationReplacementOrigination Origination { get; }

      public Tts.ISnapSas Sas { get; }

      public IReadOnlyList<(int, BritezaRange<int>)> WordPositionsInSequence => Context.WordPositionsInSequence;
    }

    private abstract class BasePronunciationRule : IPronunciationRule {

      protected abstract string DoGetPronunciationForWord(PronunciationRuleReplacerContext context, string currentReplacement);

      protected virtual void PrepareOnce(PronunciationRuleReplacerContext context) {
      }

      public abstract int Precedance { get; }

      private bool Prepared { get; set; }

      /// <summary>
      /// The Prepared flag belongs to each rule instance, so a rule prepares itself with the
      /// context of the first word it handles.
      /// </summary>
      public string GetPronunciationForWord(PronunciationRuleReplacerContext context, string currentReplacement) {
        if (!Prepared) {
          PrepareOnce(context);
          Prepared = true;
        }
        return DoGetPronunciationForWord(context, currentReplacement);
      }
    }

    private class GetPronunciationExeptionFromDatabase : BasePronunciationRule {

      public override int Precedance => 0;

      /// <summary>
      /// With a null or empty exception collection, the word passes through unchanged.
      /// </summary>
      protected override string DoGetPronunciationForWord(PronunciationRuleReplacerContext context, string currentReplacement) {
        IPronunciationExceptionCollection exceptions = context.PronunciationExceptions;
        string word = currentReplacement ?? context.Word;
        if (exceptions != null && exceptions.Count > 0) {
          return exceptions.GetReplacementWord(word, out _);
        } else {
          return word;
        }
      }
    }

    /// <summary>
    /// Changes how a lone letter is spoken when it is the final word of the sequence and occurs
    /// there only once.
    /// </summary>
    private class ProvideContextForSingleLetterOnlySentences : BasePronunciationRule {

      private bool _isNuance;
      private BritezaRange<int> _lastWordRange;

      public override int Precedance => 1;

      protected override void PrepareOnce(PronunciationRuleReplacerContext context) {
        // Uses the sequence of the first word handled; Last throws if that sequence is empty.
        var lastWordForm = context.Sequence.Last();
        _lastWordRange = lastWordForm.GetRangeInTextForTokenAtIndex(lastWordForm.Count - 1);
        _isNuance = context.Sas.TtsMngr.GetEngine(context.TtsVoiceInfo.EngineUid) is INuanceEngine;
      }

      protected override string DoGetPronunciationForWord(PronunciationRuleReplacerContext context, string currentReplacement) {
        string word = currentReplacement ?? context.Word;
        if (context.Origination == PronunciationReplacementOrigination.Character) {
          // Don't modify.
          return word;
        }
        var chars = BasicTokenizer.GetCharacters(word).ToList();
        // If the word is not a single letter (longer, or empty), bail.
        if (chars.Count != 1) {
          return word;
        }
        // If the character(s) are punctuation, bail.
        if (char.IsPunctuation(chars[0], 0)) {
          return word;
        }
        // If the word does not appear standalone, bail.
        if (context.WordPositionsInSequence.Count > 1) {
          return word;
        }
        // Item1 is the index of the sequence entry that holds the word, and that entry must be the
        // last one.
        if (context.WordPositionsInSequence[0].Item1 != (context.Sequence.Count - 1)) {
          return word;
        }
        var range = context.WordPositionsInSequence[0].Item2;
        // If not the last word in the sequence then we can assume that the sequence is being spoken by the user, and bail.
        if (!range.Equals(_lastWordRange)) {
          return word;
        }
        string name = LanguageUtilities.TryGetCultureInfo(context.TtsVoiceInfo.Language, true)?.Name;
        if (string.IsNullOrEmpty(name)) {
          return word;
        }
        // A culture name of en-US gives langCode "en" and countryCode "us". A name without a
        // hyphen leaves countryCode empty.
        var sndLocale = name.Split('-');
        string langCode = sndLocale.Length >= 1 ? sndLocale[0].ToLower() : "";
        string countryCode = sndLocale.Length > 1 ? sndLocale[1].ToLower() : "";

        // On an INuanceEngine voice, a qualifying letter in any language is lowercased and
        // followed by " ;", so the language-specific forms below are never reached.
        if (_isNuance) {
          return chars[0].ToLowerInvariant() + " ;";
        }
        // For example, "A" on an en-US voice returns "ay", but on en-GB it passes through
        // unchanged. "I" returns "eye" for any English region.
        if (langCode.Equals("en")) {
          if (word.ToLowerInvariant().Equals("i")) {
            return "eye";
          }
          if (countryCode.Equals("us")) {
            if (word.ToLowerInvariant().Equals("a")) {
              return "ay";
            }
          }
        }
        if (langCode.Equals("es")) {
          if (word.ToLowerInvariant().Equals("y")) {
            return "i";
          }
        }
        return word;
      }
    }

    /// <summary>
    /// For English voices on an IWelderiaEngine, replaces the word forms listed in _forms with
    /// their inline phonetic spelling. Any other word passes through.
    /// </summary>
    private class UsePhoneticPronunciationForWelderiaStim : BasePronunciationRule {
      private static readonly Dictionary<string, string> _forms = new Dictionary<string, string> {
        { "stim", "\\Prn=s t I1 m\\" },
        { "stims", "\\Prn=s t I1 m s\\" },
        { "stimmed", "\\Prn=s t I1 m d\\" },
        { "stimming", "\\Prn=s t I1 m I N\\" },
      };

      private bool _isWelderia;
      private string _languageCode;
      private System.Globalization.CultureInfo _voiceCulture;

      public override int Precedance => 2;

      protected override void PrepareOnce(PronunciationRuleReplacerContext context) {
        _isWelderia = context.Sas.TtsMngr.GetEngine(context.TtsVoiceInfo.EngineUid) is IWelderiaEngine;
        _voiceCulture = LanguageUtilities.TryGetCultureInfo(context.TtsVoiceInfo.Language, true);
        _languageCode = _voiceCulture?.TwoLetterISOLanguageName ?? "";
      }

      protected override string DoGetPronunciationForWord(PronunciationRuleReplacerContext context, string currentReplacement) {
        var word = currentReplacement ?? context.Word;
        if (context.Origination == PronunciationReplacementOrigination.Character) {
          // Don't modify.
          return word;
        }
        if (!_isWelderia) {
          return word;
        }
        if (!_languageCode.Equals("en")) {
          return word;
        }
        // Matching is case-insensitive under the voice culture, so "Stims" finds the "stims"
        // entry. The language check above also guarantees _voiceCulture is not null here, because
        // a null culture leaves _languageCode empty.
        if (!_forms.TryGetValue(word.ToLower(_voiceCulture), out string result)) {
          return word;
        }
        return result;
      }
    }

    /// <summary>
    /// For Croatian voices on an INuanceEngine, replaces every capital Đ with lowercase đ and
    /// leaves all other characters as they are.
    /// </summary>
    private class LowercaseDiacriticForNuance : BasePronunciationRule {
      private bool _isNuance;
      private string _languageCode;

      public override int Precedance => 3;

      protected override void PrepareOnce(PronunciationRuleReplacerContext context) {
        _isNuance = context.Sas.TtsMngr.GetEngine(context.TtsVoiceInfo.EngineUid) is INuanceEngine;
        _languageCode = LanguageUtilities.TryGetCultureInfo(context.TtsVoiceInfo.Language, true)?.TwoLetterISOLanguageName ?? "";
      }

      protected override string DoGetPronunciationForWord(PronunciationRuleReplacerContext context, string currentReplacement) {
        var word = currentReplacement ?? context.Word;
        if (context.Origination == PronunciationReplacementOrigination.Character) {
          // Don't modify.
          return word;
        }
        if (!_isNuance) {
          return word;
        }
        if (!_languageCode.Equals("hr")) {
          return word;
        }
        return word.Replace("Đ", "đ");
      }
    }
  }
}
