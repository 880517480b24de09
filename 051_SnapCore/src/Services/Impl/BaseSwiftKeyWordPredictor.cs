using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Briteza.LanguageModel.Core;
using Briteza.Prediction.SwiftKey;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Abstract class for prediction using SwiftKey
    /// </summary>
    public abstract class BaseSwiftKeyWordPredictor : IWordPredictor, IDisposable
    {
        /// <summary>
        /// Holds one subfolder per language id with the learned model; ResetDynamicModel deletes
        /// that subfolder.
        /// </summary>
        private readonly string _dynamicModelDirectory;

        private readonly string _langId;

        /// <summary>
        /// Holds one subfolder per language id, unpacked from the bundled zip the first time that
        /// language is used.
        /// </summary>
        private readonly string _staticModelDirectory;

        /// <summary>
        /// Shared by all instances; it decides which language ids are supported and what an
        /// unsupported id maps to.
        /// </summary>
        private static readonly LanguageResourceMap ResourceMap = new SwiftKeyResourceMap();

        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<BaseSwiftKeyWordPredictor>>();

        /// <summary>
        /// Completes when background creation ends. It is null for an unsupported language, and
        /// DoGetPredictions clears it after its first await of the task, whatever the outcome.
        /// </summary>
        private TaskCompletionSource<BaseSwiftKeyPredictor> _createPredictorTcs;

        /// <summary>
        /// Stays null until a prediction request picks up the created predictor, so training calls
        /// before that are dropped.
        /// </summary>
        private BaseSwiftKeyPredictor _swiftKeyPredictor;

        /// <summary>
        /// Constructor of the <see cref="BaseSwiftKeyWordPredictor" /> class
        /// </summary>
        /// <param name="staticModelsDirectoryPath">The directory containing static models</param>
        /// <param name="dynamicModelsDirectoryPath">The directory containing dynamic models</param>
        /// <param name="langId">Eg: en-US</param>
        protected BaseSwiftKeyWordPredictor(string staticModelsDirectoryPath, string dynamicModelsDirectoryPath, string langId)
        {
            _dynamicModelDirectory = dynamicModelsDirectoryPath;
            _staticModelDirectory = staticModelsDirectoryPath;
            _langId = langId;

            // The requested id is swapped for a supported one; null means unsupported, and then no
            // predictor is ever created.
            _langId = ResourceMap.GetSupportedLanguageOrDefault(_langId);

            if (_langId == null)
            {
                //language not supported
                return;
            }

            // Must exist before creation starts, because CreateSwiftKeyPredictor completes this
            // instance.
            _createPredictorTcs = new TaskCompletionSource<BaseSwiftKeyPredictor>();

            // Runs in the background so the constructor returns at once; callers see the result or
            // failure through the task above.
            CreateSwiftKeyPredictor().FireAndForget(_logger);
        }

        /// <summary>
        /// The maximum predictions retrievable when we have no context
        /// </summary>
        public abstract int MaxPredictionsRetrievableWithNoContext { get; }

        /// <summary>
        /// Updates the dynamic model with the content of the parameter <see cref="sequenceText" />
        /// </summary>
        /// <param name="sequenceText">the sequence to train the dynamic model on</param>
        public void UpdateDynamicModel(string sequenceText)
        {
            // Does nothing until a prediction request has assigned the predictor.
            _swiftKeyPredictor?.UpdateDynamicModel(sequenceText);
        }

        /// <summary>
        /// Gets predictions based on history, content and separator
        /// </summary>
        /// <param name="history">the previous content</param>
        /// <param name="context">the current content</param>
        /// <param name="separator">the separator between history and context</param>
        /// <param name="numPredictions">the number of predictions</param>
        /// <param name="predictionsAction">a method to be call with the predictions when completed</param>
        public void GetPredictions(
            string history,
            string context,
            string separator,
            int numPredictions,
            Action<IReadOnlyList<string>> predictionsAction)
        {
            // Returns at once; the callback runs later, and never if the predictor could not be
            // loaded.
            DoGetPredictions(history, context, separator, numPredictions, predictionsAction).FireAndForget(_logger);
        }

        /// <summary>
        /// Resets the dynamic model
        /// The new dynamic model will be created when <see cref="GetPredictions" /> is called
        /// </summary>
        public void ResetDynamicModel()
        {
            if (_langId == null)
            {
                //language not supported
                return;
            }

            // The old predictor has the dynamic model from this folder loaded, so it is released
            // before the folder is deleted. A creation not yet picked up is released when it ends.
            if (_swiftKeyPredictor == null)
            {
                _createPredictorTcs?.Task.ContinueWith(t => t.Result.Dispose(), TaskContinuationOptions.OnlyOnRanToCompletion);
            }

            _swiftKeyPredictor?.Dispose();
            _swiftKeyPredictor = null;
            var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            var dynamicModelPath = Path.Combine(_dynamicModelDirectory, _langId);
            if (fileStore.Exists(dynamicModelPath))
            {
                fileStore.DeleteFolder(dynamicModelPath, true);
            }

            // A new task makes the next prediction request wait for the rebuilt predictor. The
            // static model is not unpacked again because its folder already exists.
            _createPredictorTcs = new TaskCompletionSource<BaseSwiftKeyPredictor>();
            CreateSwiftKeyPredictor().FireAndForget(_logger);
        }

        /// <summary>
        /// <see cref="IDisposable" />
        /// </summary>
        public void Dispose()
        {
            // Not awaited, so this returns before a pending creation finishes and is released.
            Dispose(true).FireAndForget(_logger);
            GC.SuppressFinalize(this);
        }

        private async Task CreateSwiftKeyPredictor()
        {
            var tcs = _createPredictorTcs;
            try
            {
                var paths = CoreIoc.Provider.Resolve<IAppPaths>();
                var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
                var sdk = CoreIoc.Provider.Resolve<ISwiftKeySdk>();

                // Both root folders are created first so the per-language paths below can be made
                // inside them.
                fileStore.EnsureFolderExists(_staticModelDirectory);
                fileStore.EnsureFolderExists(_dynamicModelDirectory);

                var dynamicModelPath = Path.Combine(_dynamicModelDirectory, _langId);
                fileStore.EnsureFolderExists(dynamicModelPath);

                var staticModelPath = Path.Combine(_staticModelDirectory, _langId);

                // An existing folder counts as an already unpacked model, so the zip is extracted
                // only on first use of a language.
                if (!fileStore.FolderExists(staticModelPath))
                {
                    var sourcePath = Path.Combine(paths.ReadonlyAppDataDir, "SwiftKeyModels", _langId + ".zip");
                    // The random name keeps extractions apart, for example "abcd1234.xyz" becomes
                    // folder "abcd1234".
                    var destTempPath = Path.Combine(paths.TempDir, Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));

                    var zipFileService = CoreIoc.Provider.Resolve<IZipFileService>();

                    // Unpacks into the temporary folder first; the contents are then moved into
                    // the static folder and the temporary folder is removed.
                    zipFileService.ExtractZipFile(sourcePath, destTempPath);

                    var modelPath = Path.Combine(_staticModelDirectory, _langId);

                    fileStore.EnsureFolderExists(modelPath);
                    fileStore.MoveFolderContentsRecursively(destTempPath, modelPath);
                    fileStore.DeleteFolder(destTempPath, true);
                }

                var swiftKeyPredictor = await FactorySwiftKeyPredictor(
                    sdk,
                    staticModelPath,
                    dynamicModelPath);

                // This publishes the predictor but does not assign it; DoGetPredictions does that
                // when it next runs.
                tcs.SetResult(swiftKeyPredictor);
            }
            catch (Exception e)
            {
                // The task may already have been cleared, hence the null check; the rethrow still
                // reports the failure to the background runner.
                tcs?.TrySetException(e);
                throw;
            }
        }

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">The disposing.</param>
        protected virtual async Task Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Waits for a creation that no request has picked up yet, so that predictor is
            // released too. If creation faulted, the await throws here.
            if (_swiftKeyPredictor == null && _createPredictorTcs != null)
            {
                _swiftKeyPredictor = await _createPredictorTcs.Task;
            }

            _swiftKeyPredictor?.Dispose();
        }

        /// <summary>
        /// Specialized factory method that will be called to create a <see cref="BaseSwiftKeyPredictor" />
        /// </summary>
        /// <param name="sdk">The sdk</param>
        /// <param name="staticModelPath">The static model path</param>
        /// <param name="dynamicModelPath">The dynamic model path</param>
        /// <returns>An instance of a <see cref="BaseSwiftKeyPredictor" /></returns>
        protected abstract Task<BaseSwiftKeyPredictor> FactorySwiftKeyPredictor(
            ISwiftKeySdk sdk, string staticModelPath, string dynamicModelPath);

        private async Task DoGetPredictions(
            string history,
            string context,
            string separator,
            int numPredictions,
            Action<IReadOnlyList<string>> predictionsAction)
        {
            if (_swiftKeyPredictor == null)
            {
                // A null task means either an unsupported language or an earlier failed await that
                // cleared it. A faulted task means creation threw. In both cases the failure is
                // logged and the callback is skipped.
                if (_createPredictorTcs == null ||
                    _createPredictorTcs.Task.IsFaulted)
                {
                    _logger.LogError(_createPredictorTcs?.Task?.Exception, "Failed to load WordPredictor.");
                    return;
                }

                try
                {
                    _swiftKeyPredictor = await _createPredictorTcs.Task;
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Failed to load WordPredictor.");
                    return;
                }
                finally
                {
                    // Cleared after either outcome, so later calls use the stored predictor or,
                    // after a failure, log and return.
                    _createPredictorTcs = null;
                }
            }

            // Only the prediction strings reach the callback, in the order the predictor returned
            // them.
            predictionsAction(
                (await _swiftKeyPredictor.GetPredictions(history, context, separator, numPredictions))
                .Select(p => p.Prediction)
                .ToList());
        }
    }

    /// <summary>
    /// Implementation of the SwiftKey prediction library
    /// </summary>
    public class GenericSwiftKeyWordPredictor : BaseSwiftKeyWordPredictor
    {
        /// <summary>
        /// Constructor of the class <see cref="GenericSwiftKeyWordPredictor" />.
        /// </summary>
        /// <param name="staticModelsDirectoryPath">The directory containing static models</param>
        /// <param name="dynamicModelsDirectoryPath">The directory containing dynamic models</param>
        /// <param name="langId">Eg: fr-FR</param>
        public GenericSwiftKeyWordPredictor(
            string staticModelsDirectoryPath, string dynamicModelsDirectoryPath, string langId)
            : base(staticModelsDirectoryPath, dynamicModelsDirectoryPath, langId)
        {
        }

        /// <summary>
        /// The maximum predictions retrievable when we have no context
        /// </summary>
        public override int MaxPredictionsRetrievableWithNoContext => 60;

        /// <summary>
        /// Specialized factory method that will be called to create a <see cref="BaseSwiftKeyPredictor" />
        /// </summary>
        /// <param name="sdk">The sdk</param>
        /// <param name="staticModelPath">The static model path</param>
        /// <param name="dynamicModelPath">The dynamic model path</param>
        /// <returns>An instance of a <see cref="BaseSwiftKeyPredictor" /></returns>
        protected override async Task<BaseSwiftKeyPredictor> FactorySwiftKeyPredictor(
            ISwiftKeySdk sdk, string staticModelPath, string dynamicModelPath)
        {
            // The predictor is built and loaded before it is returned, so callers get a ready
            // instance.
            var impl = new GenericSwifKeyPredictor();

            await impl.CreateAsync(sdk, staticModelPath, dynamicModelPath);

            return impl;
        }
    }

    /// <summary>
    /// WordPredictor implementation specialized for Chinese
    /// </summary>
    public class ChineseSwiftKeyWordPredictor : BaseSwiftKeyWordPredictor
    {
        /// <summary>
        /// Constructor of the class <see cref="ChineseSwiftKeyWordPredictor" />.
        /// </summary>
        /// <param name="staticModelsDirectoryPath">The directory containing static models</param>
        /// <param name="dynamicModelsDirectoryPath">The directory containing dynamic models</param>
        /// <param name="langId">Eg: zh</param>
        public ChineseSwiftKeyWordPredictor(
            string staticModelsDirectoryPath, string dynamicModelsDirectoryPath, string langId)
            : base(staticModelsDirectoryPath, dynamicModelsDirectoryPath, langId)
        {
        }

        /// <summary>
        /// The maximum predictions retrievable when we have no context
        /// </summary>
        public override int MaxPredictionsRetrievableWithNoContext => 200;

        /// <summary>
        /// Specialized factory method that will be called to create a <see cref="BaseSwiftKeyPredictor" />
        /// </summary>
        /// <param name="sdk">The sdk</param>
        /// <param name="staticModelPath">The static model path</param>
        /// <param name="dynamicModelPath">The dynamic model path</param>
        /// <returns>An instance of a <see cref="BaseSwiftKeyPredictor" /></returns>
        protected override async Task<BaseSwiftKeyPredictor> FactorySwiftKeyPredictor(
            ISwiftKeySdk sdk, string staticModelPath, string dynamicModelPath)
        {
            // Uses the Chinese loading and prediction rules.
            var impl = new ChineseSwiftKeyPredictor();

            await impl.CreateAsync(sdk, staticModelPath, dynamicModelPath);

            return impl;
        }
    }

    /// <summary>
    /// WordPredictor implementation specialized for Japanese
    /// </summary>
    public class JapaneseSwiftKeyWordPredictor : BaseSwiftKeyWordPredictor
    {
        /// <summary>
        /// Constructor of the class <see cref="JapaneseSwiftKeyWordPredictor" />
        /// </summary>
        /// <param name="staticModelsDirectoryPath">The directory containing static models</param>
        /// <param name="dynamicModelsDirectoryPath">The directory containing dynamic models</param>
        /// <param name="langId">Eg: ja</param>
        public JapaneseSwiftKeyWordPredictor(string staticModelsDirectoryPath, string dynamicModelsDirectoryPath,
            string langId)
            : base(staticModelsDirectoryPath, dynamicModelsDirectoryPath, langId)
        {
        }

        /// <summary>
        /// The maximum predictions retrievable when we have no context
        /// </summary>
        public override int MaxPredictionsRetrievableWithNoContext => 200;

        /// <summary>
        /// Specialized factory method that will be called to create a <see cref="BaseSwiftKeyPredictor" />
        /// </summary>
        /// <param name="sdk">The sdk</param>
        /// <param name="staticModelPath">The static model path</param>
        /// <param name="dynamicModelPath">The dynamic model path</param>
        /// <returns>An instance of a <see cref="BaseSwiftKeyPredictor" /></returns>
        protected override async Task<BaseSwiftKeyPredictor> FactorySwiftKeyPredictor(
            ISwiftKeySdk sdk, string staticModelPath, string dynamicModelPath)
        {
            // Uses the Japanese loading and prediction rules.
            var impl = new JapaneseSwiftKeyPredictor();

            await impl.CreateAsync(sdk, staticModelPath, dynamicModelPath);

            return impl;
        }
    }
}
