/*
 * Checks BritezaAtlasPredictionService through the engine's IPredictionService interface. A fake
 * host service returns one fixed task for any context. The test covers a real answer, a missing
 * host service and a host that returns a null task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Internal.DataModel;
using PelteMex.Prediction;
using Xunit;

namespace Program.Tests.Atlas
{
    public class PredictionServiceTests
    {
        /// <summary>
        /// Returns the task given at construction whatever the context, and that task may be null.
        /// </summary>
        private class Predictions : IBritezaAtlasPredictionService
        {
            private readonly Task<List<string>> _result;

            public Predictions(Task<List<string>> result)
            {
                _result = result;
            }

            public Task<List<string>> GetPredictionListAsync(string context) => _result;
        }

        [Fact]
        public async Task HostPredictionsReachTheEngineAndNoHostAnswerGivesAnEmptyList()
        {
            // Typed as IPredictionService so that the call goes through the interface the engine
            // uses.
            IPredictionService engine = new BritezaAtlasPredictionService(new Predictions(Task.FromResult(new List<string> { "hello", "help" })));
            Assert.Equal(new[] { "hello", "help" }, await engine.GetPredictionListAsync("he"));

            // No host service, or a host that answers with no task, gives an empty list.
            Assert.Empty(await new BritezaAtlasPredictionService(null).GetPredictionListAsync("he"));
            Assert.Empty(await new BritezaAtlasPredictionService(new Predictions(null)).GetPredictionListAsync("he"));
        }
    }
}
