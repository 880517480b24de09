using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Atlas.Models;
using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Core.Utilities;

namespace Snap.Core.Atlas
{
    /// <summary>
    /// Atlas library helper that runs atlas web api calls and converts their failures into errors.
    /// </summary>
    public sealed class AtlasLibrary
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="AtlasLibrary"/> class.
        /// </summary>
        public AtlasLibrary(ILogger<AtlasLibrary> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Tries the asynchronous atlas library method call.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="operation">The atlas library async method to call.</param>
        /// <returns></returns>
        public async Task<OperationResult<T>> TryAtlasOperation<T>(Func<Task<T>> operation)
        {
            var res = default(T);
            BritezaError error = null;
            try
            {
                res = await operation();
            }
            catch (TaskCanceledException e)
            {
                error = FactoryError(e);
            }
            catch (Exception e)
            {
                error = FactoryError(e);
                _logger.LogError(QuadaDor.MaybeTranslateQuadaDorException(e), "Atlas Operation Error");
            }

            // On failure the result is default(T) and the error is non-null. On success the error
            // is null.
            return new OperationResult<T>(res, error);
        }

        /// <summary>
        /// Tries the asynchronous atlas library command.
        /// </summary>
        /// <param name="operation">The atlas library async command to call.</param>
        /// <returns></returns>
        public async Task<BritezaError> TryAtlasOperation(Func<Task> operation)
        {
            BritezaError error = null;
            try
            {
                await operation();
            }
            catch (TaskCanceledException e)
            {
                error = FactoryError(e);
            }
            catch(Exception e)
            {
                error = FactoryError(e);
                _logger.LogError(QuadaDor.MaybeTranslateQuadaDorException(e), "Atlas Operation Error");
            }

            return error;
        }

        /// <summary>
        /// Tries the synchronous atlas library method call.
        /// </summary>
        /// <param name="operation">The atlas library method to call.</param>
        /// <returns></returns>
        public BritezaError TryAtlasOperation(Action operation)
        {
            BritezaError error = null;
            try
            {
                // Runs synchronously, so the TaskCanceledException branch applies only if the
                // action throws it directly.
                operation();
            }
            catch (TaskCanceledException e)
            {
                error = FactoryError(e);
            }
            catch (Exception e)
            {
                error = FactoryError(e);
                _logger.LogError(QuadaDor.MaybeTranslateQuadaDorException(e), "Atlas Operation Error");
            }

            return error;
        }

        static BritezaError FactoryError(Exception e)
        {
            // Tries Atlas-specific codes first, then QuadaDor codes, then falls back to
            // AtlasError_Unknown, so the result is never null.
            return BritezaError.FactoryError(InternalFactoryError, e) ?? QuadaDor.FactoryError(e) ??
                   new BritezaError("AtlasError_Unknown", e);
        }

        static BritezaError InternalFactoryError(Exception e)
        {
            BritezaError error = null;
            // Translate first so that a wrapped Atlas exception is still recognised.
            e = QuadaDor.MaybeTranslateQuadaDorException(e);
            // Subclasses are tested before the AtlasLibraryException base, otherwise they would
            // map to AtlasError_Unknown. A download exception maps to Unknown through the base.
            if (e is AtlasLibraryItemNotFoundException)
                error = new BritezaError("AtlasError_ItemNotFound", e);
            else if (e is AtlasLibraryNotLoggedInException)
                error = new BritezaError("AtlasError_NotLoggedIn", e);
            else if (e is AtlasLibraryException)
                error = new BritezaError("AtlasError_Unknown", e);
            // Null for exceptions that are not Atlas exceptions, which lets the caller's fallback
            // chain continue.
            return error;
        }
    }
}
