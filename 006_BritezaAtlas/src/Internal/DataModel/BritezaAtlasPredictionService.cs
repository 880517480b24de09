/*
 * Adapts the app's prediction service to IPredictionService.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using PelteMex.Prediction;

using Briteza.Atlas.Interfaces;

namespace Briteza.Atlas.Internal.DataModel
{
    internal sealed class BritezaAtlasPredictionService : IPredictionService
    {
        private readonly IBritezaAtlasPredictionService _predictionService;

        public BritezaAtlasPredictionService(IBritezaAtlasPredictionService predictionService)
        {
            _predictionService = predictionService;
        }

        /// <summary>
        /// Stored only; nothing in this class calls it.
        /// </summary>
        public SimpleValidationDelegate OnSimpleValidation { get; set; }

        public Task<List<string>> GetPredictionListAsync(string context)
        {
            // A missing service, or one that returns a null task, yields a completed task with an
            // empty list.
            return _predictionService?.GetPredictionListAsync(context) ?? Task.FromResult(new List<string>());
        }
    }
}
