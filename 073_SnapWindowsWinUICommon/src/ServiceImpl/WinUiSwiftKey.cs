/*
 * Provides an ISwiftKeySdk whose real implementation is chosen on first use. In Arm64 processes it
 * is a proxy that forwards every call to an IAdapterServiceClient taken from the IoC container; in
 * any other process it is the SDK returned by NativeSdkFactory. The proxy stands for each object
 * the adapter creates (session, model set description, tag selector, results filter, sequence,
 * context) by the Guid the adapter returns. It wraps that Guid in a small private class, which
 * passes it back on later calls and on Dispose. Proxy methods block until the adapter call
 * finishes and then return an already-completed task.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using System.Threading;
using System.Threading.Tasks;

using Snap.Core.Ioc;
using Snap.Windows.Adapter.Client;
using Snap.Windows.Adapter.Contracts.SwiftKey;

using Briteza.Prediction.SwiftKey;
using Briteza.Prediction.SwiftKey.Native;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

public class WinUiSwiftKey : ISwiftKeySdk
{
    /// <summary>
    /// Holds the chosen implementation once it has been built; it stays null until a member first
    /// reads Impl.
    /// </summary>
    private ISwiftKeySdk? _impl;
    /// <summary>
    /// Builds the implementation on first access and then reuses it for every later call. Because
    /// Dispose also goes through this property, disposing before any other call first creates an
    /// implementation and then disposes it.
    /// </summary>
    private ISwiftKeySdk Impl => _impl ??= FactorySwiftKeySdk();

    public Task<ISession> CreateSession(string license)
        => Impl.CreateSession(license);

    public Task<IModelSetDescription> CreateModelSetDescription(string filePath)
        => Impl.CreateModelSetDescription(filePath);

    public Task<IModelSetDescription> CreateDynamicModelSetDescription(string filePath, int ngramOrder, string[] tags,
        DynamicModelType modelType)
        => Impl.CreateDynamicModelSetDescription(filePath, ngramOrder, tags, modelType);

    public Task<ITagSelector> CreateAllModelsTagSelector()
        => Impl.CreateAllModelsTagSelector();

    public Task<IResultsFilter> CreateResultsFilter(int total, CapitalizationHint capitalizationHint,
        VerbatimMode verbatimMode, PredictionMode predictionMode, CorrectionMode correctionMode,
        PredictionSearchType searchType)
        => Impl.CreateResultsFilter(total, capitalizationHint, verbatimMode, predictionMode, correctionMode, searchType);

    public void Dispose()
        => Impl.Dispose();

    /// <summary>
    /// Picks the implementation from the architecture of the running process. An Arm64 process gets
    /// the adapter proxy, and any other architecture, such as X64, gets the native SDK from the
    /// factory.
    /// </summary>
    private static ISwiftKeySdk FactorySwiftKeySdk()
        => RuntimeInformation.ProcessArchitecture == Architecture.Arm64
            ? new SwiftKeyArm64()
            : NativeSdkFactory.CreateNativeSwiftkeySdk();

    /// <summary>
    /// Forwards each ISwiftKeySdk call to the adapter service and wraps the Guid it returns in the
    /// matching private class. Objects handed back into the proxy are matched by wrapper type, so
    /// only wrappers this proxy created can reach the adapter.
    /// </summary>
    private class SwiftKeyArm64 : ISwiftKeySdk
    {
        /// <summary>
        /// Shared with every wrapper this proxy creates, so all their calls reach the same adapter
        /// client.
        /// </summary>
        private readonly IAdapterServiceClient _adapter;

        public SwiftKeyArm64()
        {
            // Takes the adapter client from the container; CoreIoc must have IAdapterServiceClient
            // registered before the first Arm64 call reaches Impl.
            _adapter = CoreIoc.Provider.Resolve<IAdapterServiceClient>();
            // Tells the adapter to create its SDK instance and waits for it, so that no session or
            // description is requested before that instance exists.
            _adapter.SwiftKeySdk_CreateAsync(CancellationToken.None).Wait();
        }

        /// <summary>
        /// Waits for the adapter to open a session under the license and wraps the Guid it returns.
        /// The session wrapper then builds its trainer, tokenizer and predictor from that same
        /// Guid.
        /// </summary>
        public Task<ISession> CreateSession(string license)
            => Task.FromResult<ISession>(new AdapterSession(_adapter,
                _adapter.SwiftKeySdk_CreateSessionAsync(license, CancellationToken.None).Result));

        public Task<IModelSetDescription> CreateModelSetDescription(string filePath)
            => Task.FromResult<IModelSetDescription>(new AdapterModelSetDescription(_adapter,
                _adapter.SwiftKeySdk_CreateModelSetDescriptionAsync(filePath, CancellationToken.None).Result));

        /// <summary>
        /// Converts the model type into the adapter's enum before the call. The Guid that comes
        /// back is wrapped like a file-based description, so Session.Load accepts both kinds.
        /// </summary>
        public Task<IModelSetDescription> CreateDynamicModelSetDescription(string filePath, int ngramOrder,
            string[] tags, DynamicModelType modelType)
            => Task.FromResult<IModelSetDescription>(new AdapterModelSetDescription(_adapter,
                _adapter.SwiftKeySdk_CreateDynamicModelSetDescriptionAsync(filePath, ngramOrder, tags,
                    ToAdapter(modelType), CancellationToken.None).Result));

        public Task<ITagSelector> CreateAllModelsTagSelector()
            => Task.FromResult<ITagSelector>(new AdapterTagSelector(_adapter,
                _adapter.SwiftKeySdk_CreateAllModelsTagSelectorAsync(CancellationToken.None).Result));

        /// <summary>
        /// Converts all five enum arguments with the ToAdapter overloads below, while total is
        /// passed through as it is. The filter Guid that comes back is what GetPredictions later
        /// sends to the adapter.
        /// </summary>
        public Task<IResultsFilter> CreateResultsFilter(int total, CapitalizationHint capitalizationHint,
            VerbatimMode verbatimMode, PredictionMode predictionMode, CorrectionMode correctionMode,
            PredictionSearchType searchType)
            => Task.FromResult<IResultsFilter>(new AdapterResultsFilter(_adapter,
                _adapter.SwiftKeySdk_CreateResultsFilterAsync(total, ToAdapter(capitalizationHint), ToAdapter(verbatimMode),
                    ToAdapter(predictionMode), ToAdapter(correctionMode), ToAdapter(searchType), CancellationToken.None).Result));

        /// <summary>
        /// Disposes only the adapter's SDK instance; sessions and other wrappers are disposed
        /// through their own Dispose methods.
        /// </summary>
        public void Dispose()
            => _adapter.SwiftKeySdk_DisposeAsync(CancellationToken.None).Wait();

        #region Conversions

        /// <summary>
        /// Only Tokens is matched by name; every other value, including an integer cast outside the
        /// enum, becomes Phrases.
        /// </summary>
        private static AdapterDynamicModelType ToAdapter(DynamicModelType modelType)
        {
            return modelType switch
            {
                DynamicModelType.Tokens => AdapterDynamicModelType.Tokens,
                _ => AdapterDynamicModelType.Phrases
            };
        }
        /// <summary>
        /// None, First and Second map one to one, and any other value maps to All. For example,
        /// (CapitalizationHint)42 becomes AdapterCapitalizationHint.All.
        /// </summary>
        private static AdapterCapitalizationHint ToAdapter(CapitalizationHint capitalizationHint)
        {
            return capitalizationHint switch
            {
                CapitalizationHint.None => AdapterCapitalizationHint.None,
                CapitalizationHint.First => AdapterCapitalizationHint.First,
                CapitalizationHint.Second => AdapterCapitalizationHint.Second,
                _ => AdapterCapitalizationHint.All
            };
        }
        /// <summary>
        /// Weak maps to Weak, and every other value maps to Strict.
        /// </summary>
        private static AdapterVerbatimMode ToAdapter(VerbatimMode verbatimMode)
        {
            return verbatimMode switch
            {
                VerbatimMode.Weak => AdapterVerbatimMode.Weak,
                _ => AdapterVerbatimMode.Strict
            };
        }
        /// <summary>
        /// FromValidHistory maps to itself, and every other value maps to ForEmptyContext.
        /// </summary>
        private static AdapterPredictionMode ToAdapter(PredictionMode predictionMode)
        {
            return predictionMode switch
            {
                PredictionMode.FromValidHistory => AdapterPredictionMode.FromValidHistory,
                _ => AdapterPredictionMode.ForEmptyContext
            };
        }
        /// <summary>
        /// CapitalExtra maps to itself, and every other value maps to KeyDistance.
        /// </summary>
        private static AdapterCorrectionMode ToAdapter(CorrectionMode correctionMode)
        {
            return correctionMode switch
            {
                CorrectionMode.CapitalExtra => AdapterCorrectionMode.CapitalExtra,
                _ => AdapterCorrectionMode.KeyDistance
            };
        }
        /// <summary>
        /// Five search types map by name, and any value not listed maps to SubsequenceNeutral.
        /// </summary>
        private static AdapterPredictionSearchType ToAdapter(PredictionSearchType searchType)
        {
            return searchType switch
            {
                PredictionSearchType.Basic => AdapterPredictionSearchType.Basic,
                PredictionSearchType.Substring => AdapterPredictionSearchType.Substring,
                PredictionSearchType.Suffix => AdapterPredictionSearchType.Suffix,
                PredictionSearchType.SubsequenceString => AdapterPredictionSearchType.SubsequenceString,
                PredictionSearchType.SubsequencePhonetic => AdapterPredictionSearchType.SubsequencePhonetic,
                _ => AdapterPredictionSearchType.SubsequenceNeutral
            };
        }

        #endregion

        /// <summary>
        /// Represents one adapter session by its Guid. Its trainer, tokenizer and predictor all use
        /// that same Guid as their SessionId, so they act on this session.
        /// </summary>
        private class AdapterSession : ISession
        {
            private readonly IAdapterServiceClient _adapter;

            public AdapterSession(IAdapterServiceClient adapter, Guid instanceId)
            {
                _adapter = adapter;
                InstanceId = instanceId;

                Trainer = new AdapterTrainer(_adapter, InstanceId);
                Tokenizer = new AdapterTokenizer(_adapter, InstanceId);
                Predictor = new AdapterPredictor(_adapter, InstanceId);
            }

            public Guid InstanceId { get; }
            public ITrainer Trainer { get; }
            public ITokenizer Tokenizer { get; }
            public IPredictor Predictor { get; }

            IPunctuator ISession.Punctuator => throw new NotImplementedException();
            ISentenceSegmenter ISession.SentenceSegmenter => throw new NotImplementedException();

            public Task<bool> Load(IModelSetDescription description)
            {
                // Only descriptions created by this proxy carry an adapter Guid. A description
                // from anywhere else gives false without any adapter call.
                if(description is not AdapterModelSetDescription descriptionAdapter)
                    return Task.FromResult(false);
                
                // Sends the session Guid and the description Guid, and returns the adapter's load
                // result.
                return Task.FromResult(
                    _adapter.SwiftKeySdk_Session_LoadAsync(InstanceId, descriptionAdapter.InstanceId,
                        CancellationToken.None).Result);
            }

            public Task EnableStochasticTokenization(bool enable)
            {
                // Waits for the adapter before returning, so a later prediction runs with the new
                // setting.
                _adapter.SwiftKeySdk_Session_EnableStochasticTokenizationAsync(InstanceId, enable,
                    CancellationToken.None).Wait();
                return Task.CompletedTask;
            }

            public Task SetFloatParameter(string target, string property, float value)
            {
                // Target, property and value are passed to the adapter unchanged.
                _adapter.SwiftKeySdk_Session_SetFloatParameterAsync(InstanceId, target, property, value,
                    CancellationToken.None).Wait();
                return Task.CompletedTask;
            }

            /// <summary>
            /// Disposes the session on the adapter side only. The trainer, tokenizer and predictor
            /// hold no adapter objects of their own, so they have nothing to release.
            /// </summary>
            public void Dispose()
                => _adapter.SwiftKeySdk_Session_DisposeAsync(InstanceId, CancellationToken.None).Wait();
        }

        /// <summary>
        /// Trains the session named by SessionId.
        /// </summary>
        private class AdapterTrainer : ITrainer
        {
            private readonly IAdapterServiceClient _adapter;

            public AdapterTrainer(IAdapterServiceClient adapter, Guid sessionId)
            {
                _adapter = adapter;
                SessionId = sessionId;
            }

            public Guid SessionId { get; }

            public Task AddSequence(ISequence sequence)
            {
                // A sequence that is not an adapter sequence, such as one from the native SDK, is
                // ignored and nothing is sent to the adapter.
                if(sequence is not AdapterSequence sequenceAdapter)
                    return Task.CompletedTask;
                
                _adapter.SwiftKeySdk_Trainer_AddSequenceAsync(SessionId, sequenceAdapter.InstanceId,
                    CancellationToken.None).Wait();
                return Task.CompletedTask;
            }

            public Task AddSequence(ISequence sequence, ITagSelector selector)
            {
                if(sequence is not AdapterSequence sequenceAdapter)
                    return Task.CompletedTask;
                
                // Both the sequence and the selector must be adapter wrappers; if either is not,
                // the call returns without training.
                if(selector is not AdapterTagSelector selectorAdapter)
                    return Task.CompletedTask;
                
                _adapter.SwiftKeySdk_Trainer_AddSequenceAsync(SessionId, sequenceAdapter.InstanceId,
                    selectorAdapter.InstanceId, CancellationToken.None).Wait();
                return Task.CompletedTask;
            }

            /// <summary>
            /// Returns the adapter's result for writing the trained session.
            /// </summary>
            public Task<bool> Write()
                => Task.FromResult(
                    _adapter.SwiftKeySdk_Trainer_WriteAsync(SessionId, CancellationToken.None).Result);
        }

        /// <summary>
        /// Splits text inside the adapter session and returns the results as wrappers that can be
        /// passed back into the trainer or predictor.
        /// </summary>
        private class AdapterTokenizer : ITokenizer
        {
            private readonly IAdapterServiceClient _adapter;

            public AdapterTokenizer(IAdapterServiceClient adapter, Guid sessionId)
            {
                _adapter = adapter;
                SessionId = sessionId;
            }

            public Guid SessionId { get; }

            /// <summary>
            /// The returned sequence is an adapter object that the caller owns and should dispose.
            /// </summary>
            public Task<ISequence> Split(string value)
                => Task.FromResult<ISequence>(new AdapterSequence(_adapter,
                    _adapter.SwiftKeySdk_Tokenizer_SplitAsync(SessionId, value, CancellationToken.None).Result));

            /// <summary>
            /// The returned context is an adapter object that the caller owns and should dispose.
            /// Its Guid is what the first GetPredictions overload sends back to the adapter.
            /// </summary>
            public Task<IContextCurrentWord> SplitContextCurrentWord(string value, int contextSize, bool atStartOfMessage)
                => Task.FromResult<IContextCurrentWord>(new AdapterContextCurrentWord(_adapter,
                    _adapter
                        .SwiftKeySdk_Tokenizer_SplitContextCurrentWordAsync(SessionId, value, contextSize, atStartOfMessage,
                            CancellationToken.None).Result));
        }

        private class AdapterPredictor : IPredictor
        {
            private readonly IAdapterServiceClient _adapter;

            public AdapterPredictor(IAdapterServiceClient adapter, Guid sessionId)
            {
                _adapter = adapter;
                SessionId = sessionId;
            }

            public Guid SessionId { get; }
            public IInputMapper? InputMapper => null;

            /// <summary>
            /// Both arguments must be adapter wrappers; otherwise an empty array comes back without
            /// any adapter call.
            /// </summary>
            public Task<IPrediction[]> GetPredictions(IContextCurrentWord context, IResultsFilter filter)
            {
                if(context is not AdapterContextCurrentWord contextAdapter || filter is not AdapterResultsFilter filterAdapter)
                    return Task.FromResult(Array.Empty<IPrediction>());
                
                // Each prediction the adapter returns is wrapped, so the array has exactly as many
                // entries as the adapter's result.
                var result = _adapter.SwiftKeySdk_Predictor_GetPredictionsAsync(SessionId, contextAdapter.InstanceId, filterAdapter.InstanceId, CancellationToken.None).Result
                    .Select(prediction => new AdapterPrediction(prediction)).ToArray();
                return Task.FromResult<IPrediction[]>(result);
            }

            public Task<IPrediction[]> GetPredictions(ISequence history, string context, IResultsFilter filter,
                CapitalizationHint unused)
            {
                // Needs an adapter sequence for history and an adapter results filter; in every
                // other case it returns an empty array. The context string is passed to the
                // adapter as plain text.
                if(history is not AdapterSequence historyAdapter || filter is not AdapterResultsFilter filterAdapter)
                    return Task.FromResult(Array.Empty<IPrediction>());
                
                // Sends the history sequence Guid, the raw context text and the filter Guid, and
                // wraps each prediction that comes back.
                var result = _adapter.SwiftKeySdk_Predictor_GetPredictionsAsync(SessionId, historyAdapter.InstanceId, context, filterAdapter.InstanceId, CancellationToken.None).Result
                    .Select(prediction => new AdapterPrediction(prediction)).ToArray();
                return Task.FromResult<IPrediction[]>(result);
            }
        }

        /// <summary>
        /// Holds only the adapter Guid of a description; Session.Load reads that Guid when the
        /// description is passed in.
        /// </summary>
        private class AdapterModelSetDescription : IModelSetDescription
        {
            private readonly IAdapterServiceClient _adapter;

            public AdapterModelSetDescription(IAdapterServiceClient adapter, Guid instanceId)
            {
                _adapter = adapter;
                InstanceId = instanceId;
            }

            public Guid InstanceId { get; }

            /// <summary>
            /// Releases the description on the adapter side.
            /// </summary>
            public void Dispose()
                => _adapter.SwiftKeySdk_ModelSetDescription_DisposeAsync(InstanceId, CancellationToken.None).Wait();
        }

        /// <summary>
        /// Holds the Guid that Trainer.AddSequence sends with a tag selector.
        /// </summary>
        private class AdapterTagSelector : ITagSelector
        {
            private readonly IAdapterServiceClient _adapter;

            public AdapterTagSelector(IAdapterServiceClient adapter, Guid instanceId)
            {
                _adapter = adapter;
                InstanceId = instanceId;
            }

            public Guid InstanceId { get; }

            public void Dispose()
                => _adapter.SwiftKeySdk_TagSelector_DisposeAsync(InstanceId, CancellationToken.None).Wait();
        }

        /// <summary>
        /// Holds the Guid that both GetPredictions overloads send to the adapter.
        /// </summary>
        private class AdapterResultsFilter : IResultsFilter
        {
            private readonly IAdapterServiceClient _adapter;

            public AdapterResultsFilter(IAdapterServiceClient adapter, Guid instanceId)
            {
                _adapter = adapter;
                InstanceId = instanceId;
            }

            public Guid InstanceId { get; }

            public void Dispose()
                => _adapter.SwiftKeySdk_ResultsFilter_DisposeAsync(InstanceId, CancellationToken.None).Wait();
        }

        /// <summary>
        /// Holds the Guid of a tokenized sequence for use in training and as prediction history.
        /// </summary>
        private class AdapterSequence : ISequence
        {
            private readonly IAdapterServiceClient _adapter;

            public AdapterSequence(IAdapterServiceClient adapter, Guid instanceId)
            {
                _adapter = adapter;
                InstanceId = instanceId;
            }

            public Guid InstanceId { get; }

            public void Dispose()
                => _adapter.SwiftKeySdk_Sequence_DisposeAsync(InstanceId, CancellationToken.None).Wait();
        }

        /// <summary>
        /// Holds the Guid of a context/current-word split for the first GetPredictions overload.
        /// </summary>
        private class AdapterContextCurrentWord : IContextCurrentWord
        {
            private readonly IAdapterServiceClient _adapter;

            public AdapterContextCurrentWord(IAdapterServiceClient adapter, Guid instanceId)
            {
                _adapter = adapter;
                InstanceId = instanceId;
            }

            public Guid InstanceId { get; }

            public void Dispose()
                => _adapter.SwiftKeySdk_ContextCurrentWord_DisposeAsync(InstanceId, CancellationToken.None).Wait();
        }

        /// <summary>
        /// Exposes an adapter prediction through IPrediction. Size and Prediction are read from the
        /// wrapped object on each access and are not copied.
        /// </summary>
        private class AdapterPrediction : IPrediction
        {
            private readonly AdapterSwiftKeySdkPrediction _impl;

            public AdapterPrediction(AdapterSwiftKeySdkPrediction impl)
            {
                _impl = impl;
            }

            public int Size => _impl.Size;

            public string Prediction => _impl.Prediction;
        }
    }
}
