using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelteMex.Prediction
{
    /// <summary>
    /// Makes the list of predicted words for the text typed so far.
    /// </summary>
    public interface IPredictionService
    {
        SimpleValidationDelegate OnSimpleValidation { get; set; }

        Task<List<string>> GetPredictionListAsync(string context);
    }
}
