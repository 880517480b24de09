/*
 * SwiftKey SDK part of the adapter contract. Service-side objects are referred to by Guid handles:
 * create and split methods return a Guid, later calls pass it back, and a matching _Dispose method
 * takes it. The enums have no explicit values, so their numbers follow declaration order.
 */
using System;
using System.Collections.Generic;

namespace Snap.Windows.Adapter.Contracts.SwiftKey
{
    public enum AdapterDynamicModelType
    {
        PrimaryDynamicModel,
        OtherDynamicModel,
        Tokens,
        Phrases,
    }

    public enum AdapterVerbatimMode
    {
        Disabled,
        Enabled,
        Weak,
        Strict,
    }

    /// <summary>
    /// LowerCase through All are numbered 0 to 7. None is 4, a plain member, not an alias.
    /// </summary>
    public enum AdapterCapitalizationHint
    {
        LowerCase,
        InitialUpperCase,
        UpperCase,
        ForceLowerCase,
        None,
        First,
        Second,
        All,
    }

    public enum AdapterPredictionMode
    {
        CurrentWordPredict,
        RetrospectiveCorrect,
        FromValidHistory,
        ForEmptyContext,
    }

    public enum AdapterCorrectionMode
    {
        Default,
        Aggressive,
        CapitalExtra,
        KeyDistance,
    }

    public enum AdapterPredictionSearchType
    {
        Normal,
        Pinyin,
        Zhuyin,
        Cangjie,
        Stroke,
        Japanese,
        Basic,
        Substring,
        Suffix,
        SubsequenceString,
        SubsequencePhonetic,
        SubsequenceNeutral,
    }

    /// <summary>
    /// One prediction result: the text in Prediction and an int Size returned with it.
    /// </summary>
    public struct AdapterSwiftKeySdkPrediction
    {
        public int Size { get; set; }
        public string Prediction { get; set; }
    }

    public interface ISwiftKeySdkApi
    {
        /// <summary>
        /// Unlike the other create and dispose pairs, these take no handle.
        /// </summary>
        void SwiftKeySdk_Create();
        void SwiftKeySdk_Dispose();

        /// <summary>
        /// Takes a license string and returns the session handle that the Session_, Trainer_,
        /// Tokenizer_ and Predictor_ calls take first.
        /// </summary>
        Guid SwiftKeySdk_CreateSession(string license);
        void SwiftKeySdk_Session_Dispose(Guid sessionId);

        Guid SwiftKeySdk_CreateModelSetDescription(string filePath);
        /// <summary>
        /// Both description kinds are released by ModelSetDescription_Dispose and loaded into a
        /// session by Session_Load, which returns a bool.
        /// </summary>
        Guid SwiftKeySdk_CreateDynamicModelSetDescription(string filePath, int ngramOrder, string[] tags, AdapterDynamicModelType modelType);
        void SwiftKeySdk_ModelSetDescription_Dispose(Guid modelSetDescriptionId);

        Guid SwiftKeySdk_CreateAllModelsTagSelector();
        void SwiftKeySdk_TagSelector_Dispose(Guid tagSelectorId);

        /// <summary>
        /// The returned handle is what both GetPredictions methods take as resultsFilterId.
        /// </summary>
        Guid SwiftKeySdk_CreateResultsFilter(int total, AdapterCapitalizationHint capitalizationHint, AdapterVerbatimMode verbatimMode, AdapterPredictionMode predictionMode, AdapterCorrectionMode correctionMode, AdapterPredictionSearchType searchType);
        void SwiftKeySdk_ResultsFilter_Dispose(Guid resultsFilterId);

        bool SwiftKeySdk_Session_Load(Guid sessionId, Guid modelSetDescriptionId);
        void SwiftKeySdk_Session_EnableStochasticTokenization(Guid sessionId, bool enable);
        void SwiftKeySdk_Session_SetFloatParameter(Guid sessionId, string target, string property, float value);

        void SwiftKeySdk_Trainer_AddSequence(Guid sessionId, Guid sequenceId);
        /// <summary>
        /// Adds a tag selector handle to AddSequence. Trainer_Write returns a bool.
        /// </summary>
        void SwiftKeySdk_Trainer_AddSequence2(Guid sessionId, Guid sequenceId, Guid tagSelectorId);
        bool SwiftKeySdk_Trainer_Write(Guid sessionId);

        /// <summary>
        /// GetPredictions takes a contextId, while GetPredictions2 takes a historyId plus raw
        /// context text.
        /// </summary>
        Guid SwiftKeySdk_Tokenizer_Split(Guid sessionId, string value);
        Guid SwiftKeySdk_Tokenizer_SplitContextCurrentWord(Guid sessionId, string value, int contextSize, bool atStartOfMessage);

        void SwiftKeySdk_Sequence_Dispose(Guid sequenceId);
        void SwiftKeySdk_ContextCurrentWord_Dispose(Guid contextId);

        List<AdapterSwiftKeySdkPrediction> SwiftKeySdk_Predictor_GetPredictions(Guid sessionId, Guid contextId, Guid resultsFilterId);
        List<AdapterSwiftKeySdkPrediction> SwiftKeySdk_Predictor_GetPredictions2(Guid sessionId, Guid historyId, string context, Guid resultsFilterId);
    }
}
