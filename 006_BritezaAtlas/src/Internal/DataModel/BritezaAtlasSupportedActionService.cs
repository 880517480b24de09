/*
 * Decides whether a named action may run, using three fixed name lists. The two unsupported lists
 * are copied into hash sets at construction. IsActionSupported checks the font names first, then
 * the observable set, which also shows a user notification, then the silent set. Any other name
 * counts as supported. The notification service is dereferenced for observable names, so it must
 * be non-null for those calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using Briteza.Atlas.Interfaces;

namespace Briteza.Atlas.Internal.DataModel
{
    internal class BritezaAtlasSupportedActionService : ISupportedActionService
    {
        private readonly HashSet<string> _unsupportedObservableActions;
        private readonly HashSet<string> _unsupportedNonObservableActions;
        private readonly IBritezaAtlasNotificationService _notificationService;
        /// <summary>
        /// Names that pass only for certain data. Font and FontFace are also in the non-observable
        /// list, so an unsupported font family falls through and is refused silently.
        /// </summary>
        private readonly string[] _conditionallySupportedActionNames = new[]
        {
            "Font",
            "FontFace",
        };
        
        /// <summary>
        /// Refused names that the user is told about through the notification service.
        /// </summary>
        private readonly string[] _unsupportedObservableActionNames = new[]
        {
            "InsertImage",
            "ChangeWordForm",
            "ChangeWordVariant",
            "SaveWordList",
            "NewPageFromTemplate",
            "WriteTextToFile",
            "LoadTextFromFile",
            "LoadWordList",
            "FileNew",
            "InsertSoundFile",
            "SaveText",
            "SaveTextAs",
            "SaveToTextFile",
            "LoadText",
            "LoadTextAndSymbolate",
            "Print",
            "PrintProject",
            "PrintMessageWindow",
            "SpellCheck",
            "InsertSpeechEffect",
            "InsertPause",
            "ApplySpeechStyle",
            "NewSpeechStyle"
        };

        /// <summary>
        /// Refused names that fail quietly, with no notification.
        /// </summary>
        private readonly string[] _unsupportedNonObservableActionNames = new[]
        {
            "SymbolateWhat",
            "SymbolateWords",
            "IsPartOfSpeech",
            "TransformWord",
            "SymbolateText",
            "SymbolsForWord",
            "SymbolsFromTag",
            "WordsFromTag",
            "GetMessageFileName",
            "SpellMode",
            "IsWordInDictionary",
            "Font",
            "FontFace",
            "DoEmphasis",
            "DoPitch",
            "DoRate",
            "DoSpell",
            "DoVoice",
            "DoVolume",
            "Pitch",
            "Rate",
            "SpeechVolume",
            "Voice",
            "PerfEvent",
            "SetAccessMethod",
            "SetVoice",
            "SetBooleanSetting",
            "SetNumberSetting",
            "SetStringSetting",

        };

        /// <summary>
        /// Constructor.
        /// </summary>
        public BritezaAtlasSupportedActionService(IBritezaAtlasNotificationService notificationService)
        {
            // The hash sets give fast lookups on each call; the arrays remain the source lists,
            // and the conditional array is still searched linearly.
            _unsupportedObservableActions = new HashSet<string>(_unsupportedObservableActionNames);
            _unsupportedNonObservableActions = new HashSet<string>(_unsupportedNonObservableActionNames);
            _notificationService = notificationService;
        }

        /// <summary>
        /// Check if the requested action is one we support.
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="data">Optional data associated with the action.</param>
        /// <returns></returns>
        public bool IsActionSupported(string actionName, object data = null)
        {
            if (_conditionallySupportedActionNames.Contains(actionName))
            {
                if (actionName == "Font" || actionName == "FontFace")
                {
                    // For example, Font with data "Arial" returns true only if the font service
                    // accepts that family. If the data is not a string, data as string is null,
                    // and null is what gets checked.
                    if (BritezaAtlasFontService.Instance.IsFontFamilySupported(data as string))
                    {
                        return true;
                    }
                }
            }
            // This runs after the font check, so a supported font has already returned before the
            // silent list, which also holds Font and FontFace.
            if (_unsupportedObservableActions.Contains(actionName))
            {
                // Feedback to user that this action was attempted.
                _notificationService.ShowNotification("Atlas_actionNotSupportedFormat", actionName);
                return false;
            }

            if (_unsupportedNonObservableActions.Contains(actionName))
            {
                return false;
            }

            // A name in no list, including null (which neither the sets nor the array contain), is
            // treated as supported.
            return true;
        }
    }
}
